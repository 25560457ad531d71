/*
 * Edits one RTU configuration record of eight fields and exchanges it as a single colon-separated
 * string through the overridden Text property. The constructor fills default values and the given
 * address. The link label toggles the panel holding six of the fields, which the designer code
 * starts hidden.
 */
using System;
using System.Windows.Forms;

namespace PRIVIREX
{
    public partial class UserControl_Cfg : UserControl
    {
        /// <summary>
        /// The getter rebuilds this from the text boxes on every call, so what the setter stores
        /// here is not what Text returns.
        /// </summary>
        private string _text = "";
        public UserControl_Cfg(string adr)
        {
            InitializeComponent();
            textBox_ybchl.Text = "1";
            textBox_ybid.Text = "E205";
            textBox_ybpl.Text = "4";
            textBox_ybsptime.Text = "60";
            textBox_adr.Text = adr;
            textBox_ybznum.Text = "0";
            textBox_ybbnum.Text = "0";
            // Because the name starts empty, Text returns "" until a name is typed.
            textBox_name.Text = "";
        }
        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            panel1.Visible = !panel1.Visible;
        }

        public override string Text
        {
            get
            {
                // Any empty box makes the whole record empty, so "" means the record is
                // incomplete.
                if ((textBox_ybchl.Text == "") ||
                    (textBox_ybid.Text == "") ||
                    (textBox_ybpl.Text == "") ||
                    (textBox_ybsptime.Text == "") ||
                    (textBox_ybznum.Text == "") ||
                    (textBox_ybbnum.Text == "") ||
                    (textBox_adr.Text == "") ||
                    (textBox_name.Text == ""))
                {
                    _text = "";
                }
                else
                {
                    // Field order is ybchl, ybid, ybpl, ybsptime, adr, ybznum, ybbnum, name, the
                    // same order the setter splits on, e.g. "1:E205:4:60:01:0:0:W1".
                    _text = textBox_ybchl.Text + ":" +
                            textBox_ybid.Text + ":" +
                            textBox_ybpl.Text + ":" +
                            textBox_ybsptime.Text + ":" +
                            textBox_adr.Text + ":" +
                            textBox_ybznum.Text + ":" +
                            textBox_ybbnum.Text + ":" +
                            textBox_name.Text;
                }
                return _text;
            }
            set
            {
                // A null value leaves the boxes unchanged. Fewer than eight parts clear every box,
                // and parts after the eighth are ignored.
                if (value != null)
                {
                    string[] str;
                    str = value.Split(':');
                    if (str.Length < 8)
                    {
                        _text = "";
                        textBox_ybchl.Text = "";
                        textBox_ybid.Text = "";
                        textBox_ybpl.Text = "";
                        textBox_ybsptime.Text = "";
                        textBox_adr.Text = "";
                        textBox_ybznum.Text = "";
                        textBox_ybbnum.Text = "";
                        textBox_name.Text = "";
                    }
                    else
                    {
                        textBox_ybchl.Text = str[0];
                        textBox_ybid.Text = str[1];
                        textBox_ybpl.Text = str[2];
                        textBox_ybsptime.Text = str[3];
                        textBox_adr.Text = str[4];
                        textBox_ybznum.Text = str[5];
                        textBox_ybbnum.Text = str[6];
                        textBox_name.Text = str[7];
                    }
                }
                // _text takes the assigned value in every case, including null or a short string,
                // replacing the "" set above.
                _text = value;
            }
        }

        /// <summary>
        /// Leaving the control calls Update, which repaints any invalidated area at once.
        /// </summary>
        private void UserControl_Cfg_Leave(object sender, EventArgs e)
        {
            this.Update();
        }
    }
}
