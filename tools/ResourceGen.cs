// Makes the library's shared resources that the first commit lacks: blank placeholder images, the
// ResourceFrm resources (four image lists in the .NET Framework ImageListStreamer format, which Mono
// reads but cannot write, and the form icon) and the translation table. Run once under Mono from the
// repository root; the outputs are committed:
//   mcs -r:System.Drawing.dll -r:System.Windows.Forms.dll tools/ResourceGen.cs -out:/tmp/ResourceGen.exe
//   mono /tmp/ResourceGen.exe
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

static class ResourceGen {
    const string Images = "Valnelix/Images/";
    const string UI = "Valnelix/UI/";

    static void Main() {
        // Valnelix.Images.Images: the bitmaps, sized as their names say.
        foreach (string n in new string[] { "check_error_10", "check_error_16", "check_ok_10", "check_ok_16", "disabled_10", "disabled_16",
                "lamp_off_10", "lamp_off_16", "lamp_on_10", "lamp_on_16", "not_connected_10", "pendingsettings_16", "removed_16", "removed_8",
                "slotje_10", "slotje_6", "slotje_8", "spark__8_on", "spark__8_off", "spark__10_on", "spark__10_off", "spark__16_on",
                "spark__16_off", "spark__20_on", "spark__20_off", "spark__32_on", "spark__32_off", "status_offline_16", "status_unknown_10",
                "status_unknown_16" }) {
            int sz = int.Parse(Regex.Match(n, @"_(\d+)(_on|_off)?$").Groups[1].Value);
            BlankPng(Images + "Resources/" + n + ".png", sz, sz);
        }
        BlankPng(Images + "Resources/logotop50.png", 255, 50);
        BlankPng(Images + "Resources/msg_icon_error.png", 32, 32);
        BlankPng(Images + "Resources/progress_filled.png", 100, 16);

        // Valnelix.UI.Calberix (012).
        BlankPng(UI + "Resources/calberix_center_bar_80.png", 930, 80);
        BlankPng(UI + "Resources/calberix_splash.png", 400, 250);
        BlankPng(UI + "Resources/calberix_window_bt_close.png", 16, 16);
        BlankPng(UI + "Resources/calberix_window_bt_maximize.png", 16, 16);
        BlankPng(UI + "Resources/calberix_window_bt_minimize.png", 16, 16);
        File.WriteAllBytes(UI + "Resources/calberix.ico", BlankIcon());

        // Valnelix.Images.ResourceFrm: as many images as each list has SetKeyName calls.
        string streamer = typeof(ImageListStreamer).AssemblyQualifiedName;
        using (ResourceWriter w = new ResourceWriter(Images + "ResourceFrm.resources")) {
            w.AddResourceData("icons_48.ImageStream", streamer, Streamer(106, 48));
            w.AddResourceData("icons_t_48.ImageStream", streamer, Streamer(115, 48));
            w.AddResourceData("icons_10.ImageStream", streamer, Streamer(6, 10));
            w.AddResourceData("icons_state_16.ImageStream", streamer, Streamer(2, 16));
            w.AddResource("$this.Icon", new Icon(new MemoryStream(BlankIcon())));
        }

        // Valnelix.Images.Properties.Resources.ValnelixTranslation: one line per text code found in
        // the sources, "code<TAB>text in the default language", the text being the code without its
        // braces. "\n" stays written as in the sources, as in the database's translation table.
        SortedSet<string> codes = new SortedSet<string>(StringComparer.Ordinal);
        Regex code = new Regex("\"(\\{[A-Za-z](?:[^\"\\\\]|\\\\.)*\\})\"");
        foreach (string f in Directory.GetFiles(".", "*.cs", SearchOption.AllDirectories)) {
            if (Regex.IsMatch(f, @"^\./(tests|stubs|tools|bin)/|/obj/")) continue;
            foreach (Match m in code.Matches(File.ReadAllText(f))) codes.Add(m.Groups[1].Value);
        }
        StringBuilder sb = new StringBuilder("Code\ten\n");
        foreach (string c in codes) {
            string text = c.Substring(1, c.Length - 2);
            if (text.StartsWith("rtf:")) text = text.Substring(4);
            sb.Append(c).Append('\t').Append(text).Append('\n');
        }
        File.WriteAllText(Images + "Properties/ValnelixTranslation.txt", sb.ToString(), new UTF8Encoding(false));
    }

    static void BlankPng(string path, int w, int h) {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (Bitmap b = new Bitmap(w, h, PixelFormat.Format32bppArgb)) {
            b.Save(path, ImageFormat.Png);
        }
    }

    // A transparent 16 and 32 pixel icon (32 bits per pixel, mask all set).
    static byte[] BlankIcon() {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        int[] sizes = { 16, 32 };
        bw.Write((short)0); bw.Write((short)1); bw.Write((short)sizes.Length);
        int offset = 6 + 16 * sizes.Length;
        foreach (int s in sizes) {
            int len = 40 + s * s * 4 + MaskStride(s) * s;
            bw.Write((byte)s); bw.Write((byte)s); bw.Write((byte)0); bw.Write((byte)0);
            bw.Write((short)1); bw.Write((short)32); bw.Write(len); bw.Write(offset);
            offset += len;
        }
        foreach (int s in sizes) {
            InfoHeader(bw, s, s * 2, 32, s * s * 4 + MaskStride(s) * s);
            bw.Write(new byte[s * s * 4]);
            bw.Write(Ones(MaskStride(s) * s));
        }
        return ms.ToArray();
    }

    static int MaskStride(int w) {
        return (w + 31) / 32 * 4;
    }

    static byte[] Ones(int n) {
        byte[] b = new byte[n];
        for (int i = 0; i < n; i++) b[i] = 0xFF;
        return b;
    }

    static void InfoHeader(BinaryWriter bw, int w, int h, int bits, int size) {
        bw.Write(40); bw.Write(w); bw.Write(h); bw.Write((short)1); bw.Write((short)bits);
        bw.Write(0); bw.Write(size); bw.Write(0); bw.Write(0); bw.Write(0); bw.Write(0);
    }

    // What ImageListStreamer.GetObjectData writes on the .NET Framework: "Data" = "MSFt" and the
    // run-length coded ImageList_Write stream (header, colour bitmap, mask bitmap; images four to a
    // row, bitmap file headers whose size field holds the header size only).
    static byte[] Streamer(int count, int size) {
        int cols = 4, rows = (count + cols - 1) / cols;
        int w = cols * size, h = rows * size;
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        bw.Write((short)0x4C49); bw.Write((short)0x101);
        bw.Write((short)count); bw.Write((short)(rows * cols)); bw.Write((short)cols);
        bw.Write((short)size); bw.Write((short)size);
        bw.Write(-1);               // CLR_NONE
        bw.Write((short)0x21);      // ILC_COLOR32 | ILC_MASK
        for (int i = 0; i < 4; i++) bw.Write((short)-1);
        // Colour bitmap: transparent black.
        bw.Write((short)0x4D42); bw.Write(54); bw.Write(0); bw.Write(54);
        InfoHeader(bw, w, h, 32, w * h * 4);
        bw.Write(new byte[w * h * 4]);
        // Mask bitmap: every pixel set, so every pixel is transparent.
        int stride = MaskStride(w);
        bw.Write((short)0x4D42); bw.Write(62); bw.Write(0); bw.Write(62);
        InfoHeader(bw, w, h, 1, stride * h);
        bw.Write(0); bw.Write(0x00FFFFFF);
        bw.Write(Ones(stride * h));
        byte[] raw = ms.ToArray();

        MemoryStream rle = new MemoryStream();
        rle.Write(Encoding.ASCII.GetBytes("MSFt"), 0, 4);
        for (int i = 0; i < raw.Length; ) {
            int n = 1;
            while (n < 255 && i + n < raw.Length && raw[i + n] == raw[i]) n++;
            rle.WriteByte((byte)n); rle.WriteByte(raw[i]);
            i += n;
        }
        MemoryStream ser = new MemoryStream();
        new BinaryFormatter().Serialize(ser, new Streamed(rle.ToArray()));
        return ser.ToArray();
    }

    [Serializable]
    class Streamed : ISerializable {
        byte[] data;
        public Streamed(byte[] d) {
            data = d;
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.SetType(typeof(ImageListStreamer));
            info.AddValue("Data", data);
        }
    }
}
