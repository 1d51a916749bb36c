/*
 * Builds and caches icons for Windows Forms ImageLists, including status variants that draw a
 * small state marker and an optional lock marker over a base icon. Base icons come from 48-pixel
 * master lists loaded lazily from a resource form. Per-size cache lists start empty and are filled
 * on demand with scaled thumbnails and composed icons, which are then copied into the caller's
 * list under names like base_state_locked_hidden. Byte-level pixel filters run through
 * ProcessBitmap, and DimImage uses one of them to fade hidden icons. GetSystemImage maps a
 * "size/name" path to one of these icons and writes it as a PNG in the temp folder.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text.RegularExpressions;

using Valnelix.Util;
using Valnelix.Util.PWEnum;

namespace Valnelix.Images {
    public static class Util {
        /// <summary>
        /// Resource lists stay null until first use by _GetImageList, GetTransparentImageList or
        /// MakeStatusIcon.
        /// </summary>
        public static ImageList icons_10 = null;
        public static ImageList state_icons_16 = null;
        public static ImageList icons_48 = null;
        public static ImageList icons_trans_48 = null;
        /// <summary>
        /// Matches AddImage's signature so AddImage can pass itself to Control.Invoke.
        /// </summary>
        public delegate void AddImageCall(ImageList list, String name, Image img);

        static Dictionary<string, Image> _baseImages = new Dictionary<string, Image>();
        static Dictionary<string, Image> _baseTransImages = new Dictionary<string, Image>();
        /// <summary>
        /// Per-size cache lists keyed by pixel width. Each list starts empty and receives
        /// thumbnails and composed status icons. Each dictionary is also its own lock object.
        /// </summary>
        public static Dictionary<int, ImageList> _icons = new Dictionary<int, ImageList>();
        public static Dictionary<int, ImageList> _trans_icons = new Dictionary<int, ImageList>();

        /// <summary>
        /// Parallel to _switchStateNames: the name at index i maps to the state at index i, so "on"
        /// at index 2 gives Online.
        /// </summary>
        private static List<SwitchState> _switchStateValues = new List<SwitchState> { SwitchState.None, SwitchState.Removed, SwitchState.Online, SwitchState.Offline, SwitchState.Unknown, SwitchState.OfflineInCircle, SwitchState.Disabled, SwitchState.Pressed, SwitchState.Awake, SwitchState.SettingsPending };
        private static List<string> _switchStateNames = new List<string> { "none", "removed", "on", "off", "unknown", "offline", "disabled", "pressed", "awake", "pending" };
        /// <summary>
        /// Suffixes recognised when MakeStatusIcon strips name segments; the state names plus
        /// "locked" and "hidden".
        /// </summary>
        private static List<string> _stateNames = new List<string> { "locked", "hidden", "none", "removed", "on", "off", "unknown", "offline", "disabled", "pressed", "awake", "pending" };

        private static Regex _lockMatch = new Regex(@"(.*)_locked$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// The greedy (.*) makes group 2 the text after the last underscore, so "pump_on" gives
        /// "pump" and "on".
        /// </summary>
        private static Regex _stateMatch = new Regex(@"(.*)_(\w+)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// p is the offset of the first byte of a four-byte pixel, and the filter edits clr in
        /// place.
        /// </summary>
        public delegate void ByteFilter(ref Byte[] clr, int p);
        public delegate Color PixelFilter(Color clr);
        /// <summary>
        /// Moves each channel halfway toward the pixel's average, since (sum + 3c)/6 = (avg + c)/2.
        /// For example, 30,60,90 has sum 180 and becomes 45,60,75. The byte at p+3 is untouched.
        /// </summary>
        public static void SemiGrey_Filter(ref Byte[] clr, int p) {
            Int32 sum = clr[p] + clr[p + 1] + clr[p + 2];
            clr[p] = (Byte)((sum + clr[p] * 3) / 6);
            clr[p + 1] = (Byte)((sum + clr[p + 1] * 3) / 6);
            clr[p + 2] = (Byte)((sum + clr[p + 2] * 3) / 6);
        }
        /// <summary>
        /// Replaces the three colour bytes with their average, so 30,60,90 becomes 60,60,60.
        /// </summary>
        public static void LightGrey_Filter(ref Byte[] clr, int p) {
            Byte sum = (Byte)((clr[p] + clr[p + 1] + clr[p + 2]) / 3);
            clr[p] = sum;
            clr[p + 1] = sum;
            clr[p + 2] = sum;
        }


        /// <summary>
        /// Adds a sixth of the channel sum to each channel below 230. For example, 60,120,180 adds
        /// 60, giving 120 (capped at 255), then 180 and 230 (capped at 230).
        /// </summary>
        public static void HighLight_Filter(ref Byte[] clr, int p) {
            Byte sum = (Byte)((clr[p] + clr[p + 1] + clr[p + 2]) / 6);
            if (clr[p] < 230) clr[p] = (Byte)(Math.Min(clr[p] + sum, 255));
            if (clr[p + 1] < 230) clr[p + 1] = (Byte)(Math.Min(clr[p + 1] + sum, 230));
            if (clr[p + 2] < 230) clr[p + 2] = (Byte)(Math.Min(clr[p + 2] + sum, 230));
        }
        /// <summary>
        /// Only pixels whose average is below 200 get their fourth byte set to a quarter of that
        /// average, so an average of 100 gives 25. Brighter pixels keep their value, so light areas
        /// stay opaque while darker ones fade.
        /// </summary>
        public static void SemiTransperant_Filter(ref Byte[] clr, int p) {
            Byte sum = (Byte)((clr[p] + clr[p + 1] + clr[p + 2]) / 3);
            if (sum < 200) {
                clr[p + 3] = (Byte)(sum / 4);
            }
        }
        /// <summary>
        /// Copies the locked pixel bytes into a managed array, runs the filter on each pixel and
        /// copies the bytes back before unlocking. The size is Width*Height*4, so the bitmap must
        /// use a 32-bit pixel format with no row padding. In the 32-bit ARGB layout the fourth byte
        /// of each pixel is alpha.
        /// </summary>
        public static void ProcessBitmap(ref Bitmap bmp, ByteFilter fltr) {
            Rectangle r = new Rectangle(0, 0, bmp.Width, bmp.Height);
            System.Drawing.Imaging.BitmapData bmpdata = bmp.LockBits(r, ImageLockMode.ReadWrite, bmp.PixelFormat);
            IntPtr ptr = bmpdata.Scan0;
            int size = bmp.Width * bmp.Height * 4;
            Byte[] clr = new Byte[size];
            Marshal.Copy(ptr, clr, 0, size);
            for (int p = 0; p < clr.Length; p += 4) {
                fltr(ref clr, p);
            }
            Marshal.Copy(clr, 0, ptr, size);
            bmp.UnlockBits(bmpdata);
        }
        /// <summary>
        /// Disposes the image it receives, so callers must use the returned bitmap instead. new
        /// Bitmap(img) gives a 32-bit ARGB bitmap, which matches ProcessBitmap's four-byte
        /// stepping.
        /// </summary>
        public static Image DimImage(Image img) {
            Bitmap tmp_bmp = new Bitmap(img);
            img.Dispose();
            ProcessBitmap(ref tmp_bmp, SemiTransperant_Filter);
            // The result is a separate copy that keeps the alpha channel.
            img = new Bitmap(tmp_bmp);
            tmp_bmp.Dispose();
            return img;
        }

        public static string TranslationData { get { return Properties.Resources.ValnelixTranslation; } }

        /// <summary>
        /// Strips extensions from the list's keys in place and returns the same list.
        /// </summary>
        public static ImageList GetImageList(ImageList imgs) {
            StripImageListKeys(imgs);
            return imgs;
        }

        /// <summary>
        /// Renames each key to the part before its first dot, so "lamp.png" becomes "lamp" and
        /// "a.b.png" becomes "a"; keys without a dot stay as they are. Returns the image count.
        /// </summary>
        public static int StripImageListKeys(ImageList il) {
            Int32 index;
            StringCollection keys = il.Images.Keys;
            foreach (String fullname in keys) {
                String name = fullname.Split('.')[0];
                if (name != fullname) {
                    index = il.Images.IndexOfKey(fullname);
                    il.Images.SetKeyName(index, name);
                }
            }
            return il.Images.Count;
        }

        /// <summary>
        /// Parses a composed name back into its parts and rebuilds it. "pump_on_locked" sets the
        /// lock flag and leaves "pump_on", whose last segment "on" maps to Online and leaves the
        /// base "pump". An unrecognised last segment stays part of the base name. The icon is
        /// always rebuilt in transparent form.
        /// </summary>
        public static String ReconstructStatusIcon(ImageList imgl, String name) {
            Boolean islocked = false;
            Match m = _lockMatch.Match(name);
            if (m.Success) {
                islocked = true;
                name = m.Groups[1].Value;
            }
            SwitchState state = SwitchState.None;
            m = _stateMatch.Match(name);
            if (m.Success) {
                Int32 state_id = _switchStateNames.IndexOf(m.Groups[2].Value);
                if (state_id >= 0) {
                    state = _switchStateValues[state_id];
                    name = m.Groups[1].Value;
                }
            }
            return MakeTransStatusIcon(imgl, name, state, islocked, false);
        }

        /// <summary>
        /// Ignores the name and returns the error message icon.
        /// </summary>
        public static Image GetImage(String name) {
            name.ToLower();
            return Images.msg_icon_error;
        }

        /// <summary>
        /// Returns one shared list per size, created under the dictionary lock so concurrent
        /// callers get the same instance. The transparent 48-pixel master is loaded first so its
        /// colour depth can be copied.
        /// </summary>
        public static ImageList GetTransparentImageList(int size) {
            lock(_trans_icons) {
                ImageList _imgl;
                if (_trans_icons.TryGetValue(size, out _imgl)) {
                    return _imgl;
                }
                if (icons_trans_48 == null) {
                    icons_trans_48 = GetImageList(ResourceFrm.Resources.icons_t_48);
                }
                _imgl = new ImageList();
                _imgl.ImageSize = new Size(size, size);
                _imgl.ColorDepth = icons_trans_48.ColorDepth;
                _trans_icons[size] = _imgl;      
                return _imgl;
            }
        }

        /// <summary>
        /// Copies only the size and colour depth, so the result has no images.
        /// </summary>
        public static ImageList CloneImageList(ImageList list) {
            ImageList res = new ImageList();
            res.ImageSize = list.ImageSize;
            res.ColorDepth = list.ColorDepth; 
            return res;
        }

        /// <summary>
        /// Callers get an empty list of the requested size and fill it through MakeIcon or
        /// MakeStatusIcon, while the shared cache list stays internal.
        /// </summary>
        public static ImageList GetImageList(int size) {
            // do not return the images from here!!!
            return CloneImageList(_GetImageList(size));
        }

        /// <summary>
        /// Casts the enum value to int and uses it as the pixel size.
        /// </summary>
        public static ImageList GetImageList(IconSize size) {
            return GetImageList((int)size);
        }

        /// <summary>
        /// Sizes 10 and 16 return resource lists that are loaded lazily without locking. Any other
        /// size gets a cached list that starts empty, is created under the _icons lock and takes
        /// its colour depth from the 48-pixel master.
        /// </summary>
        public static ImageList _GetImageList(int size) {
            switch (size) {
                case 10:
                    if (icons_10 == null) {
                         icons_10 = GetImageList(ResourceFrm.Resources.icons_10);
                    }
                    return icons_10;
                case 16:
                    if (state_icons_16 == null) {
                         state_icons_16 = GetImageList(ResourceFrm.Resources.icons_state_16);
                    }
                    return state_icons_16;
                default:
                    lock (_icons) {
                        ImageList _imgl;
                        if (_icons.TryGetValue(size, out _imgl)) {
                            return _imgl;
                        }
                        if (icons_48 == null) {
                            icons_48 = GetImageList(ResourceFrm.Resources.icons_48);
                        }
                        _imgl = new ImageList();
                        _imgl.ImageSize = new Size(size, size);
                        _imgl.ColorDepth = icons_48.ColorDepth;
                        _icons[size] = _imgl;
                        return _imgl;
                    }
            }
        }
        /// <summary>
        /// Resolves the name against the shared cache list for that size, not a caller's list.
        /// </summary>
        public static String MakeSizedIcon(int imgsz, String name) {
            return MakeIcon(_GetImageList(imgsz), name);
        }

        public static String MakeSizedIcon(int imgsz, String name, SwitchState status, Boolean islocked) {
            return MakeStatusIcon(_GetImageList(imgsz), name, status, islocked);
        }

        /// <summary>
        /// An existing key is returned as is; otherwise a plain icon is built with no state, lock
        /// or hidden marker.
        /// </summary>
        public static String MakeIcon(ImageList imglist, String name) {
            if (imglist.Images.ContainsKey(name)) {
                return name;
            }
            else {
                return MakeStatusIcon(imglist, name, SwitchState.None, false, false);
            }
        }

        public static String MakeStatusIcon(this ImageList imglist, String name, SwitchState status, Boolean islocked) {
            return MakeStatusIcon(imglist, name, status, islocked, false);
        }

        public static String MakeStatusIcon(ImageList imglist, String basename, SwitchState status, Boolean islocked, Boolean ishidden) {
            return MakeStatusIcon(imglist, false, basename, status, islocked, ishidden);
        }

        public static String MakeTransStatusIcon(ImageList imglist, String basename, SwitchState status, Boolean islocked, Boolean ishidden) {
            return MakeStatusIcon(imglist, true, basename, status, islocked, ishidden);
        }


        /// <summary>
        /// Returns the key of the composed icon in imglist. If no base icon matches, it returns the
        /// shortened name, and if any step throws, it returns "unknown". target is the shared cache
        /// list for imglist's width and holds base thumbnails and composed icons; source is the
        /// 48-pixel master.
        /// </summary>
        public static String MakeStatusIcon(ImageList imglist, Boolean usetranslist, String basename, SwitchState status, Boolean islocked, Boolean ishidden) {
            try {
                String name = basename;
                if (basename.Contains("_")) {
                    name = basename;
                }
                String staststr = "";
                // Only the width selects the cache list, and the thumbnail below uses both width
                // and height.
                ImageList target = usetranslist ? GetTransparentImageList(imglist.ImageSize.Width) : _GetImageList(imglist.ImageSize.Width);
                if (!usetranslist && icons_48 == null) icons_48 = GetImageList(ResourceFrm.Resources.icons_48);
                ImageList source = usetranslist ? icons_trans_48 : icons_48;
                // Strips trailing "_segment" parts until source knows the name, keeping any
                // stripped segment that is a state name in staststr. With only "pump" in source,
                // "pump_on" gives base "pump" and state "on". Once no underscore is left, that
                // shortened name is returned.
                if (!target.Images.ContainsKey(basename)) {
                    while (!source.Images.ContainsKey(basename)) {
                        int pos = basename.LastIndexOf('_');
                        if (pos < 0) {
                            return basename;
                        }
                        string ext = basename.Substring(pos + 1);
                        if (_stateNames.Contains(ext)) {
                            staststr = ext;
                        }
                        basename = basename.Substring(0, pos);
                    }
                }
                if (!target.Images.ContainsKey(basename)) {
                    // Each cache list scales a base icon from the 48-pixel master only once.
                    Image img = source.Images[basename].GetThumbnailImage(imglist.ImageSize.Width, imglist.ImageSize.Height, null, IntPtr.Zero);
                    target.Images.Add(basename, img);
                }
                name = basename;
                // Marker geometry: lists up to 24 pixels wide use a state marker of 10, a lock of
                // 6 and an offset of 1; larger lists use 13, 8 and 3.
                int statw = imglist.ImageSize.Width <= 24 ? 10 : 13;
                int statl = imglist.ImageSize.Width <= 24 ? 6 : 8;
                int statt = imglist.ImageSize.Width <= 24 ? 1 : 3;
                Image simg = null;
                // An explicit status overrides any state taken from the name, while None keeps it.
                switch (status) {
                    case SwitchState.Offline:
                        staststr = "off";
                        break;
                    case SwitchState.Online:
                        staststr = "on";
                        break;
                    case SwitchState.Unknown:
                        staststr = "unknown";
                        break;
                    case SwitchState.OfflineInCircle:
                        staststr = "offline";
                        break;
                    case SwitchState.Disabled:
                        staststr = "disabled";
                        break;
                    case SwitchState.Pressed:
                        staststr = "pressed";
                        break;
                    case SwitchState.Awake:
                        staststr = "awake";
                        break;
                    case SwitchState.Removed:
                        staststr = "removed";
                        break;
                    case SwitchState.SettingsPending:
                        staststr = "pending";
                        break;
                }
                // Names follow base_state_locked_hidden, e.g. "pump_on_locked".
                if (staststr.Length > 0) {
                    name = name + "_" + staststr;
                }
                if (islocked) {
                    name += "_locked";
                }
                if (ishidden) {
                    name += "_hidden";
                }
                if (imglist.Images.ContainsKey(name)) {
                    return name;
                }
                // Each composed icon is built once per cache list; later callers copy it from
                // target.
                if (!target.Images.ContainsKey(name)) {
                    switch (staststr) {
                        case "off":
                            simg = Images.lamp_off_16;
                            break;
                        case "on":
                            simg = Images.lamp_on_16;
                            break;
                        case "unknown":
                            simg = Images.status_unknown_16;
                            break;
                        case "offline":
                            simg = Images.status_offline_16;
                            break;
                        case "disabled":
                            simg = imglist.ImageSize.Width < 20 ? Images.disabled_10 : Images.disabled_16;
                            break;
                        case "active":
                            simg = Images.check_ok_16;
                            break;
                        case "pressed":
                            simg = Images.spark__16_on;
                            break;
                        case "awake":
                            simg = Images.spark__16_off;
                            break;
                        case "error":
                            simg = Images.check_error_16;
                            break;
                        case "removed":
                            simg = Images.removed_16;
                            break;
                        case "pending":
                            simg = Images.pendingsettings_16;
                            break;
                        default:
                            simg = null;
                            break;
                    }
                    Image baseimg = target.Images[basename];
                    // DimImage disposes the image it receives and returns a faded copy.
                    if (ishidden) {
                        baseimg = DimImage(baseimg);
                    }
                    // The state marker goes at the top left, at y = statt. A null marker gives a
                    // plain copy.
                    Image nwimg = OverlayImage(target, baseimg, simg, statt, statw);
                    // A negative offset places the lock at the bottom left. For 16 pixels, y = -1
                    // + (16 - 6) = 9; for 32 pixels, y = -3 + (32 - 8) = 21.
                    if (islocked) {
                        nwimg = OverlayImage(target, nwimg, Images.slotje_10, -statt, statl);
                    }
                    AddImage(target, name, nwimg);
                    baseimg.Dispose();
                    nwimg.Dispose();
                }
                // Copies the icon into the caller's list so it can be used there by name.
                AddImage(imglist, name, target.Images[name]);
                return name;
            }
            catch (Exception) {
                return "unknown";
            }
        }

        /// <summary>
        /// Draws the overlay as a statw square at x 0, and a negative staty is measured up from the
        /// bottom. Works on a clone and disposes both img and overlay, so callers must not use
        /// those afterwards.
        /// </summary>
        private static Image OverlayImage(ImageList imglist, Image img, Image overlay, int staty, int statw) {
            int statx = 0;
            int staty2 = staty >= 0 ? staty : staty + (imglist.ImageSize.Height - statw);
            Image newimg = (Image)img.Clone();
            Graphics gfx = Graphics.FromImage(newimg);
            if (overlay != null) {
                gfx.DrawImage(overlay, statx, staty2, statw, statw);
            }
            gfx.Dispose();
            img.Dispose();
            if (overlay != null) {
                overlay.Dispose();
            }
            return newimg;
        }

        /// <summary>
        /// Marshals the add onto the resource form's thread. Invoke calls back into this method,
        /// where InvokeRequired is false, and blocks until the image is added.
        /// </summary>
        public static void AddImage(ImageList list, String name, Image img) {
            if (ResourceFrm.Resources.InvokeRequired) {
                ResourceFrm.Resources.Invoke(new AddImageCall(AddImage), list, name, img);
            }
            else {
                list.Images.Add(name, img);
            }
        }
        /// <summary>
        /// Serialises temp-file writes in GetSystemImage.
        /// </summary>
        static object _imageLock = new object();

        /// <summary>
        /// Accepts "size/name" with sizes 16, 20, 32 or 48, or "misc/name"; anything else returns
        /// "error". Writes the icon to the temp folder as "&lt;size&gt;_&lt;name&gt;.png" and
        /// returns that path, rewriting the file when it is missing or was created more than 10
        /// minutes ago. The path is returned even when nothing was saved.
        /// </summary>
        public static string GetSystemImage(string path) {
            String[] pathparts = path.Split('/');
            if (pathparts.Length != 2) {
                return "error";
            }

            String subdir = Path.GetDirectoryName(path);
            String fname = Path.GetFileNameWithoutExtension(path);

            ImageList il = null;
            Image img = null;
            switch (subdir) {
                case "16":
                case "20":
                case "32":
                case "48":
                    // A name missing from this transparent list is rebuilt through
                    // ReconstructStatusIcon.
                    il = GetTransparentImageList(int.Parse(subdir));
                    break;
                case "misc":
                    img = GetImage(fname);
                    break;
                default:
                    return "error";
            }
            path = Path.GetTempPath();
            path = String.Concat(path, subdir, "_", fname, ".png");
            lock (_imageLock) {
                if (!File.Exists(path) || File.GetCreationTime(path) < DateTime.Now.AddMinutes(-10)) {
                    if (il != null) {
                        // Locks the list itself, so rebuilding and reading don't interleave with
                        // other code that locks the same list.
                        Monitor.Enter(il);
                        try {
                            if (!il.Images.ContainsKey(fname)) {
                                fname = Util.ReconstructStatusIcon(il, fname);
                            }
                            if (il.Images.ContainsKey(fname)) {
                                img = il.Images[fname];
                            }
                        } finally {
                            Monitor.Exit(il);
                        }
                    }
                    if (img != null) {
                        img.Save(path, ImageFormat.Png);
                    }
                }
                if (img != null) {
                    img.Dispose();
                }
            }
            return path;
        }
    }
}
