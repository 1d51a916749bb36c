using System.Windows.Forms;
using Valnelix.UI.Controls;
using System;
using Valnelix.UI.Forms;
using Valnelix.UI.Popups;
using Valnelix.Util;
using Valnelix.Dal;
using Font=System.Drawing.Font;

namespace Valnelix.UI {
   /// <summary>
   /// Texts pass through the TranslateText event. With no handler, every _T returns its code
   /// unchanged.
   /// </summary>
   public class PWTranslator {
      public delegate String TranslateTextHandler(String control, String code);

      // LOCALIZATION function
      public static event PWTranslator.TranslateTextHandler TranslateText;

      private static PWForm _form;
      /// <summary>
      /// The search starts at the control's parent and matches only subclasses of PWForm, not
      /// PWForm itself. A null result also replaces the cached form, whose name the control-less
      /// overloads use.
      /// </summary>
      public static PWForm GetForm(Control control) {
         if(_form == null || control != null) {
            Control c = control == null ? null : control.Parent;
            while(c != null && !c.GetType().IsSubclassOf(typeof(PWForm))) {
               c = c.Parent;
            }
            _form = (PWForm)c;
         }
         return _form;
      }

      public static String _T(String code) {
         return _T(_form == null ? "" : _form.Name, code);
      }

      /// <summary>
      /// A format error returns the raw code. Without a handler, the code is returned unformatted.
      /// </summary>
      public static String _F(String code, params Object[] arg) {
         try {
            return (TranslateText != null) ? String.Format(_T(code), arg) : code;
         } catch { }
         return code;
      }

      public static String _T(Control control, String code) {
         GetForm(control);
         return _T(_form == null ? "" : _form.Name, code);
      }

      public static String _F(Control control, String code, params Object[] arg) {
         try {
            return (TranslateText != null) ? String.Format(_T(control, code), arg) : code;
         } catch { }
         return code;
      }


      public static String _T(String owner, String code) {
         // Null or empty codes never reach the handler.
         if(TranslateText != null && code != null && code.Length > 0) {
            return TranslateText(owner, code);
         } else {
            return code;
         }
      }

      public static void _T(TreeNodeCollection nds) {
         if(nds == null) {
            return;
         }
         foreach(TreeNode nd in nds) {
            // Children are translated before their parent.
            _T(nd.Nodes);
            nd.Text = _T(nd.TreeView, nd.Text);
            nd.ToolTipText = _T(nd.TreeView, nd.ToolTipText);
         }
      }

      public static void _T(PWComboBox cb) {
         // Only data-bound boxes are translated. Titles are rewritten in place.
         if(cb.DataSource != null) {
            for(int i = cb.Items.Count - 1; i >= 0; i--) {
               ((PWItem)cb.Items[i]).Title = _T(cb, ((PWItem)cb.Items[i]).Title);
            }
         }
      }

      public static void TranslateControls(PWForm frm) {
         frm.Text = _T(frm, frm.Text);
         TranslateControls((Control)frm);
      }

      public static void TranslateControls(Control control) {
         string nm;
         ListView lv;
         string rtf;
         foreach(Control ctrl in control.Controls) {
            // Children are handled first. Fonts smaller than Util.Font are raised to it.
            TranslateControls(ctrl);
            if(ctrl.Font.Size < Util.Font.Size) {
               ctrl.Font = Util.Font;
            }
            if(ctrl.GetType() == typeof(PWImageControl) || ctrl.GetType().IsSubclassOf(typeof(PWImageControl))) {
               ((PWImageControl)ctrl).Title = _T(ctrl, ((PWImageControl)ctrl).Title);
            }
            nm = ctrl.GetType().Name;
            if(nm != null) {
               // Matches the exact type name, so subclasses of TreeView or ListView take the
               // default branch.
               switch(nm) {
               case "TreeView":
                  _T(((TreeView)ctrl).Nodes);
                  break;
               case "ListView":
                  lv = (ListView)ctrl;
                  foreach(ColumnHeader co in lv.Columns) {
                     co.Text = _T(ctrl, co.Text);
                  }
                  break;
               case "PWComboBox":
                  _T((PWComboBox)ctrl);
                  break;
               case "PWRtfBox":
               case "RichTextBox":
                  if(!ctrl.Text.StartsWith("{")) {
                     break; // Only translate '{' texts
                  }
                  // The translated text is first set as plain text. Setting it escapes
                  // backslashes, so doubled \b, \i and \par are turned back into control words. A
                  // trailing \par is dropped to avoid an extra empty line.
                  if(ctrl.Text.StartsWith("{rtf:")) {
                     try {
                        rtf = _T(ctrl, ctrl.Text); // Translate entire contents
                        ((RichTextBox)ctrl).Text = rtf;
                        rtf = ((RichTextBox)ctrl).Rtf;
                        rtf = rtf.Replace("\\\\b", "\\b").Replace("\\\\i", "\\i").Replace("\\\\par", "\\par").Trim();
                        if(rtf.EndsWith("\\par\r\n}")) {
                           rtf = rtf.Replace("\\par\r\n}", "}");
                        }
                        ((RichTextBox)ctrl).Rtf = rtf;
                     } catch(Exception) {
                        // Marks any failure visibly instead of throwing.
                        ctrl.Text = "ERR: " + ctrl.Text;
                     }
                  } else {
                     ctrl.Text = _T(ctrl, ctrl.Text);
                  }
                  break;
               // A PWUserControl with a tooltip gets the tooltip translated instead of Text.
               default:
                  // All other controls
                  if(ctrl is PWUserControl && !String.IsNullOrEmpty((ctrl as PWUserControl).ToolTipText)) {
                     (ctrl as PWUserControl).ToolTipText = _T(ctrl, (ctrl as PWUserControl).ToolTipText);
                  } else {
                     ctrl.Text = _T(ctrl, ctrl.Text);
                  }
                  break;
               }
            }
         }
      }
   } // end class
} // end namespace
