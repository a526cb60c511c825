/*
 * Turns a list of troubleshooting entries into either a WPF FlowDocument or plain text, and saves
 * text to a file the user picks. The FlowDocument converter makes one paragraph per non-blank
 * entry and asks TroubleshootingToInline for a styled inline, which is chosen by the entry's
 * output type. The string converter joins the trimmed entries line by line. SaveStringToTxtFile
 * picks a save dialog by comparing the OS version string, and writes the text only if a path came
 * back.
 */
namespace Brilerel.WirelessConfiguration.Services
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Atheros.Toolkit;
    using Microsoft.Win32;
    using static Brilerel.WirelessConfiguration.Models.Troubleshoot;

    public static class TroubleshootingToFlowDocumentConverter
    {
        public static FlowDocument Convert(ObservableCollection<Troubleshooting> rbList)
        {
            FlowDocument fd = new FlowDocument();

            // A null or empty list gives an empty document, not null, so callers can bind the
            // result directly.
            if (null == rbList || rbList.Count == 0)
            {
                return fd;
            }
            else
            {
                foreach (var item in rbList)
                {
                    // Null, empty and whitespace-only entries produce no paragraph at all.
                    if (null == item.text || item.text.Trim().Length == 0)
                        continue;
                    Paragraph parag = new Paragraph();
                    // The trim is written back into the source item, so the caller's collection is
                    // changed and later readers see the trimmed text.
                    item.text = item.text.Trim();
                    parag.Inlines.Add(TroubleshootingToInline.Convert(item));

                    fd.Blocks.Add(parag);
                }
            }

            return fd;
        }
    }

    public static class TroubleshootingToString
    {
        public static String Convert(ObservableCollection<Troubleshooting> rbList)
        {
            StringBuilder sb = new StringBuilder();
            if (null == rbList || rbList.Count == 0)
            {
                return sb.ToString();
            }
            else
            {
                foreach (var item in rbList)
                {
                    if (null == item.text || item.text.Trim().Length == 0)
                        continue;
                    // Every kept entry, including the last, is followed by a newline, so two
                    // entries "a" and "b" give "a", newline, "b", newline.
                    sb.Append(item.text.Trim());
                    sb.Append(Environment.NewLine);
                }
            }

            return sb.ToString();
        }
    }

    public static class TroubleshootingToInline
    {
        public static Inline Convert(Troubleshooting tb)
        {
            Inline inline = null;

            // outputType is an int, so each case casts the enum member; any value not listed falls
            // to the black Run in the default case.
            switch (tb.outputType)
            {
                // Result entries are the only ones both underlined and bold: blue, with the Bold
                // nested inside the Underline.
                case (int)TroubleshootIndicationType.RESULT_CMD:
                    Underline underline = new Underline();
                    underline.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
                    Bold bold = new Bold();
                    bold.Inlines.Add(tb.text);
                    underline.Inlines.Add(bold);
                    inline = underline;
                    break;
                case (int)TroubleshootIndicationType.COMMAND:
                    //MY_CMD (PING 192.1681.1)
                    inline = new Bold
                    {
                        Inlines = { tb.text },
                        Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(60, 150, 50))
                    };
                    break;
                case (int)TroubleshootIndicationType.ERROR_MSG:
                    //ERR_MSG
                    inline = new Bold
                    {
                        Inlines = { tb.text },

                        Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0))
                    };
                    break;
                case (int)TroubleshootIndicationType.SUCCESS_MSG:
                    //SUCCESS_CMD (PING SUCCESS)
                    inline = new Run
                    {
                        Text = tb.text,

                        Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 0))
                    };
                    break;
                case (int)TroubleshootIndicationType.MY_SCAN://MY_SCAN_RESUALT
                    inline = new Run
                    {
                        Text = tb.text,

                        Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 255))

                    };
                    break;
                default:
                    inline = new Run
                    {
                        Text = tb.text,

                        Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(000, 0, 000))

                    };
                    break;
            }
            return inline;
        }

    }

    public static class SaveStringToTxtFile
    {
        /// <summary>
        /// The filter text is read from localized resources once, when the class is first used, and
        /// both dialogs share it.
        /// </summary>
        private static string filter = ResourceManager.GetLocalization<string>("WirelessConfiguration/WCTroubleShootingSaveFileFilter");
        public static void save(String data)
        {

            string path = null;

            // The comparison works on strings, not numbers: "6.2.9200.0" sorts after "6.2" and
            // takes the WPF dialog, "6.1.7601" sorts before it, and "10.0.19041" also sorts before
            // it because '1' < '6', so it takes the WinForms dialog.
            if (String.Compare(Environment.OSVersion.Version.ToString(), "6.2") > 0)
            {
                path = GetFilePathWin8();
            }
            else
            {
                path = GetFilePathWin7();

            }

            // A null path means the user cancelled the dialog; nothing is written and no file is
            // created.
            if (null != path)
            {

                // FileMode.Create truncates a file that already exists at the chosen path.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {

                    using (StreamWriter sw = new StreamWriter(fs))
                    {


                        sw.Write(data);
                        sw.Flush();
                        sw.Close();
                        fs.Close();
                    }
                }
            }


        }
        /// <summary>
        /// WinForms dialog; only DialogResult.OK counts as a choice, any other result returns null.
        /// </summary>
        private static String GetFilePathWin7()
        {
            System.Windows.Forms.SaveFileDialog saveWin7 = new System.Windows.Forms.SaveFileDialog();
            saveWin7.Filter = filter;
            System.Windows.Forms.DialogResult result = saveWin7.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                return saveWin7.FileName;
            }

            return null;
        }
        private static String GetFilePathWin8()
        {
            SaveFileDialog saveWin8 = new SaveFileDialog();
            saveWin8.Filter = filter;
            // The WPF dialog returns a nullable bool; only true is a confirmed choice, while false
            // and null both return null.
            bool? result = saveWin8.ShowDialog();
            if (result == true)
            {
                return saveWin8.FileName;
            }

            return null;
        }
    }
}
