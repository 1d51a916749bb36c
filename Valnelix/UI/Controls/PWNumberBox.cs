/*
 * A text box for numeric input that filters keystrokes, parses its text into a double and
 * redisplays the number through a format string. The KeyPress handler lets digits, backspace and a
 * single decimal symbol through, and turns the minus key into a sign toggle. Value parses the text
 * and returns NaN on failure, and Format turns NaN into 0. Leaving the box, and setting
 * FormatString or AcceptNegative, all re-assign the text through Format, so invalid text is shown
 * as a formatted 0.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Valnelix.Settings;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
	/// <summary>
	/// TextBox that can only be used for the input of numbers
	/// </summary>
	public class PWNumberBox: PWTextBox
	{
		public char DecimalSymbol;

		#region Private members
	
		private string formatString;
		private bool acceptNegative = true;

		private System.ComponentModel.IContainer components;
		#endregion Private members

		#region Constructor
		public PWNumberBox()
			: base()
		{
			InitializeComponent();

			this.formatString = "0.00";

			this.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.MaxLength = 12;

			// Finds the current culture's decimal separator by formatting 1.1: a result such as
			// "1,1" selects ',' and anything else selects '.'.
			string testnumber = string.Format("{0:0.0}", 1.1);
			if(testnumber.IndexOf(',') > 0)
				DecimalSymbol = ',';
			else
				DecimalSymbol = '.';

			this.Value = 0;

			this.KeyPress += new KeyPressEventHandler(this.PWNumberBox_KeyPress);
			this.Leave += new EventHandler(PWNumberBox_Leave);

		}

		private void PWNumberBox_Leave(object sender, EventArgs e)
		{
			this.Text = Format(this.Value);
		}
		
		/// <summary>
		/// Wraps FormatString into a composite format, e.g. "0.00" becomes "{0:0.00}", so 3.456 is
		/// shown as "3.46" with the current culture's separator.
		/// </summary>
		public string Format(double value)
		{
			if(double.IsNaN(value))
				value = 0;

			string fs = "{0:" + this.FormatString + "}";
			return string.Format(fs ,value);

		}

		public double Value
		{
			get
			{
				double value = 0;
				// Swaps the detected decimal symbol for '.' before parsing with PWSettings.NFI;
				// unparsable text yields NaN rather than 0.
				if(double.TryParse(this.Text.Replace( this.DecimalSymbol, '.' ), NumberStyles.Any, PWSettings.NFI, out value))
				{
					return value;
				}
				return double.NaN;
			}
			set
			{
				this.Text = this.Format(value);
			}
		}

		/// <summary>
		/// All incoming keypresses are checked. Allowed keypresses are:
		/// - 0..9
		/// - ,
		/// - .
		/// - Basically the decimal symbols 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PWNumberBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// A key already handled elsewhere is left alone.
			if(e.Handled)
				return;

			if(e.KeyChar >= '0' && e.KeyChar <= '9')
				return;

			string text = this.Text.Trim();
			int start = this.SelectionStart;
			switch(e.KeyChar)
			{
				case '.':
				case ',':
					// A separator key is let through only if it is the detected symbol, the format
					// string shows decimals, and the text has no separator yet or the caret sits
					// just before the existing one.
					if(this.DecimalSymbol == e.KeyChar)
					{
						string fs = formatString.Replace('.', this.DecimalSymbol);
						if(fs.Contains(this.DecimalSymbol.ToString()))
						{
							if(text.IndexOf(DecimalSymbol) < 0 || (start < text.Length && text[start] == DecimalSymbol))
								return;
						}
					}
					break;
				// Minus toggles the sign instead of being typed: if a '-' is present the first
				// character is dropped, otherwise one is prepended when negatives are allowed, and
				// the caret shifts by one to stay on the same digit.
				case '-':
					if(text.IndexOf('-') >= 0)
					{
						this.Text = text.Substring(1);
						this.SelectionStart = Math.Max(0, start - 1);
					}
					else if(this.acceptNegative)
					{
						this.Text = "-" + text;
						this.SelectionStart = start + 1;
					}
					break;
				case '\x08':
					return;
			}
			// Every key not returned from above, including a toggled minus, is suppressed.
			e.Handled = true;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// When BubbleEvent reports the key as processed, base command-key handling is skipped.
			if(BubbleEvent.ProcessCmdKey(this, ref msg, keyData))
				return true;
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion Constructor



		#region Dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion Dispose

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		[Description("The format of the number")]
		[Category("Behaviour")]
		[DefaultValue("0.00")]
		public string FormatString
		{
			get
			{
				return this.formatString;
			}
			set
			{
				this.formatString = value;
				// Re-assigning Value parses the current text and formats it again with the new
				// format; unparsable text becomes 0.
				this.Value = this.Value; //this updates the format of the displayed string
			}
		}

		[Category("Behaviour")]
		[Description("true if value may be negative")]
		[DefaultValue(true)]
		public bool AcceptNegative
		{
			get
			{
				return acceptNegative;
			}
			set
			{
				acceptNegative = value;
				this.Value = this.Value;	//this updates the format of the displayed string
			}
		}
	}
}
