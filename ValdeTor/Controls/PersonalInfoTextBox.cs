using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI;

namespace ValdeTor.Controls
{
    /// <summary>
    /// One row of a PersonalInfoPanel for the personal info item of its Name: a check box for a
    /// yes/no item (Type "B"), a caption and text box for a text item, or only a text for a name
    /// ending in "_text". Save stores the value in the item.
    /// </summary>
    public class PersonalInfoTextBox : UserControl
    {
        private Label _label = new Label();
        private TextBox _textBox = new TextBox();
        private CheckBox _checkBox = new CheckBox();

        public event EventHandler CheckChanged;

        public PersonalInfoTextBox(string name)
        {
            Name = name;
            Height = 24;
            _label.Location = new Point(0, 4);
            _label.Size = new Size(150, 20);
            _textBox.Location = new Point(150, 0);
            _textBox.Width = 250;
            _checkBox.Location = new Point(0, 0);
            _checkBox.Width = 400;
            _checkBox.CheckedChanged += new EventHandler(_checkBox_CheckedChanged);
            if (name.EndsWith("_text"))
            {
                _label.AutoSize = false;
                _label.Size = new Size(400, 36);
                _label.Text = PWTranslator._T("{" + name + "}");
                Height = 40;
                Controls.Add(_label);
                return;
            }
            PWPersonalInfo info = PWPersonalInfo.GetByName(name);
            if (info.Type == "B")
            {
                _checkBox.Text = PWTranslator._T("{" + name + "}");
                _checkBox.Checked = info.Bool;
                Controls.Add(_checkBox);
            }
            else
            {
                _label.Text = PWTranslator._T("{" + name + "}");
                _textBox.Text = info.Value;
                Controls.Add(_label);
                Controls.Add(_textBox);
            }
        }

        public TextBox TextBox { get { return _textBox; } }

        public CheckBox CheckBox { get { return _checkBox; } }

        /// <summary>
        /// A required text item is not saved while empty.
        /// </summary>
        public bool Required { get; set; }

        public override string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }

        /// <summary>
        /// Stores the value; false (and nothing stored) when a required text is empty.
        /// </summary>
        public bool Save()
        {
            if (Name.EndsWith("_text"))
                return true;
            PWPersonalInfo info = PWPersonalInfo.GetByName(Name);
            if (info.Type == "B")
            {
                info.Bool = _checkBox.Checked;
                return true;
            }
            if (Required && Enabled && _textBox.Text.Trim() == "")
            {
                _label.ForeColor = Color.Red;
                return false;
            }
            _label.ForeColor = ForeColor;
            info.Value = _textBox.Text.Trim();
            return true;
        }

        private void _checkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (CheckChanged != null)
                CheckChanged(this, e);
        }
    }
}
