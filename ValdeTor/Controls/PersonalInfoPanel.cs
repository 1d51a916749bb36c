using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ValdeTor.Controls
{
    /// <summary>
    /// A list of personal info rows, one PersonalInfoTextBox per name given to Setup. A name with
    /// a '*' in front is a required item (the key is the name without it); a name ending in
    /// "_text" is a text row.
    /// </summary>
    public class PersonalInfoPanel : UserControl
    {
        private Dictionary<string, PersonalInfoTextBox> _infoControls = new Dictionary<string, PersonalInfoTextBox>();

        /// <summary>
        /// Raised when the check box of a row changes; the sender is the row.
        /// </summary>
        public event EventHandler CheckChanged;

        public Dictionary<string, PersonalInfoTextBox> InfoControls { get { return _infoControls; } }

        /// <summary>
        /// True when every row was saved by the last Save.
        /// </summary>
        public bool IsValid { get; set; }

        public void Setup(FeaturesMeter.MeterFeature feature, bool readOnly, List<string> names)
        {
            SuspendLayout();
            Controls.Clear();
            _infoControls.Clear();
            int y = 0;
            foreach (string s in names)
            {
                string name = s.TrimStart('*');
                PersonalInfoTextBox box = new PersonalInfoTextBox(name);
                box.Required = s.StartsWith("*");
                box.Enabled = !readOnly;
                box.Top = y;
                box.Width = Width;
                box.CheckChanged += new EventHandler(box_CheckChanged);
                y += box.Height;
                _infoControls[name] = box;
                Controls.Add(box);
            }
            ResumeLayout();
        }

        /// <summary>
        /// Saves the rows of the given names first, then all others; false when a row was not
        /// saved.
        /// </summary>
        public bool Save(params string[] names)
        {
            bool ok = true;
            List<PersonalInfoTextBox> boxes = new List<PersonalInfoTextBox>();
            foreach (string name in names)
                if (_infoControls.ContainsKey(name))
                    boxes.Add(_infoControls[name]);
            foreach (PersonalInfoTextBox box in _infoControls.Values)
                if (!boxes.Contains(box))
                    boxes.Add(box);
            foreach (PersonalInfoTextBox box in boxes)
                ok &= box.Save();
            IsValid = ok;
            return ok;
        }

        private void box_CheckChanged(object sender, EventArgs e)
        {
            if (CheckChanged != null)
                CheckChanged(sender, e);
        }
    }
}
