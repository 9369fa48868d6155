/*
 * Shows an about window whose branding text is chosen on load from the product name passed to the
 * constructor, with the build number taken from application properties. Every key press is fed to
 * two small state machines in the preview key handler, and completing either typed word reveals
 * EggMenu together with one of its items. The More item swaps the credit stack for a second scroll
 * until Less swaps it back. The clipboard button copies three application-property lines and the
 * version text.
 */
using System;
using Framework.UI.Localization;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Management;

namespace VSE
{
    public partial class About_Dialog : Window
    {
        /// <summary>
        /// The default value is read from Application.Current.Properties once, when the type's
        /// static fields are initialised, so a build number stored after that point is not picked
        /// up unless BuildNumber is set on the instance.
        /// </summary>
        public static DependencyProperty BuildNumberProperty = DependencyProperty.Register("BuildNumber", typeof(string), typeof(About_Dialog), new PropertyMetadata((string)Application.Current.Properties["build_number"]));

        public string BuildNumber
        {
            get { return (string)GetValue(BuildNumberProperty); }
            set { SetValue(BuildNumberProperty, value); }
        }

        private static string m_VideoCardName;
        /// <summary>
        /// Each read runs a fresh WMI query over all video controllers. With several adapters the
        /// loop overwrites the static field, so the last caption wins; with none, the previous
        /// value (null before any match) is returned.
        /// </summary>
        public string VideoCardName
        {
            get
            {
                using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT Caption FROM Win32_VideoController"))
                using (ManagementObjectCollection results = query.Get())
                {
                    foreach (ManagementObject videoInfo in results)
                    {
                        // Each ManagementObject is disposed as soon as its caption has been copied
                        // out.
                        using (videoInfo)
                            m_VideoCardName = videoInfo.Properties["Caption"].Value.ToString();
                    }
                }
                return m_VideoCardName;
            }
        }

        private Key m_LastMoreKeyPressed;
        private Key m_LastWhackKeyPressed;
        private string m_ProdName;

        /// <summary>
        /// An empty or omitted product name leaves m_ProdName null, which OnLoaded treats as the
        /// non-Selroto branding.
        /// </summary>
        public About_Dialog(string prodName = "")
        {
            if (!string.IsNullOrEmpty(prodName))
            {
                m_ProdName = prodName;
            }
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            //If Verdi or Vectar, display Selroto.
            bool isSelroto = false;
            if (!string.IsNullOrEmpty(m_ProdName))
            {
                // Only these two product names, compared case-insensitively, select the Selroto
                // strings and credit line.
                if (string.Equals(m_ProdName, "Verdi", StringComparison.OrdinalIgnoreCase) || string.Equals(m_ProdName, "Vectar", StringComparison.OrdinalIgnoreCase))
                {
                    isSelroto = true;
                }
            }

            // Both resource-key choices and the credit-line swap below hinge on the single
            // isSelroto flag, so the branding stays consistent within one dialog.
            Credit_Scroll1.Text = LocalizedString.GetStringResource(isSelroto?  "Selroto" : "ZennoNia");
            Window_Label.Text = LocalizedString.GetStringResource(isSelroto? "AboutSelrotoVirtualSetEditor" : "AboutZennoNiaVirtualSetEditor");
            Credit_Scroll2.Text = LocalizedString.GetStringResource("VirtualSetEditorAdvancedEdition");
            // Reads the dependency property rather than the application property directly, so a
            // value set on the instance before loading overrides the default.
            Credit_Scroll2p5.Text = BuildNumber;
            // Collapsed removes the default credit line from layout entirely, and the alternative
            // line is shown in its place.
            if (isSelroto)
            {
                Credit_Scroll3.Visibility = Visibility.Collapsed;
                Credit_Scroll3_Viz.Visibility = Visibility.Visible;
            }

        }

        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ClipboardButtonClick(object sender, RoutedEventArgs e)
        {
            var stringBldr = new System.Text.StringBuilder();
            // A missing application property casts to null and StringBuilder.Append(null) adds
            // nothing, so that line comes out empty but its newline is still written.
            stringBldr.Append((string)Application.Current.Properties["about01"]).Append('\n');
            stringBldr.Append((string)Application.Current.Properties["about02"]).Append('\n');
            stringBldr.Append((string)Application.Current.Properties["about03"]).Append('\n');
            // The extra newline leaves a blank line between the three property lines and the
            // version text.
            stringBldr.Append('\n');
            stringBldr.Append(Credit_Scroll_Version.Text);
            Clipboard.SetText(stringBldr.ToString());
        }

        /// <summary>
        /// Each tracker stores the last letter of its word matched in order, and any key that does
        /// not continue the sequence resets it to Key.None. Example: M, O, R, E reveals the More
        /// item, while M, O, X resets on X and M must be typed again.
        /// </summary>
        private void AboutDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checked first, so an M always restarts the sequence, even partway through.
            if (e.Key == Key.M)
            {
                m_LastMoreKeyPressed = Key.M;
            }
            else if (m_LastMoreKeyPressed == Key.M && e.Key == Key.O)
            {
                m_LastMoreKeyPressed = Key.O;
            }
            else if (m_LastMoreKeyPressed == Key.O && e.Key == Key.R)
            {
                m_LastMoreKeyPressed = Key.R;
            }
            else if (m_LastMoreKeyPressed == Key.R && e.Key == Key.E)
            {
                m_LastMoreKeyPressed = Key.E;
                // The menus are only made visible here; later key presses reset the tracker but
                // leave the menus shown.
                EggMenu.Visibility = Visibility.Visible;
                MoreMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                m_LastMoreKeyPressed = Key.None;
            }
            // Runs whatever the first chain did. The two words share no letters, so a key that
            // advances one tracker resets the other.
            if (e.Key == Key.W)
            {
                m_LastWhackKeyPressed = Key.W;
            }
            else if (m_LastWhackKeyPressed == Key.W && e.Key == Key.H)
            {
                m_LastWhackKeyPressed = Key.H;
            }
            else if (m_LastWhackKeyPressed == Key.H && e.Key == Key.A)
            {
                m_LastWhackKeyPressed = Key.A;
            }
            else if (m_LastWhackKeyPressed == Key.A && e.Key == Key.C)
            {
                m_LastWhackKeyPressed = Key.C;
            }
            else if (m_LastWhackKeyPressed == Key.C && e.Key == Key.K)
            {
                m_LastWhackKeyPressed = Key.K;
                EggMenu.Visibility = Visibility.Visible;
                WhackMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                m_LastWhackKeyPressed = Key.None;
            }
        }

        private void OnMoreClicked(object sender, RoutedEventArgs e)
        {
            More_Scroll.Visibility = Visibility.Visible;
            // Hidden rather than Collapsed keeps the credit stack's layout space reserved while
            // More_Scroll is shown.
            TheCreditScrollStack.Visibility = Visibility.Hidden;
            // The More item stays hidden while its content is open and is restored by
            // OnLessClicked.
            MoreMenuItem.Visibility = Visibility.Collapsed;
        }

        private void OnLessClicked(object sender, RoutedEventArgs e)
        {
            More_Scroll.Visibility = Visibility.Hidden;
            TheCreditScrollStack.Visibility = Visibility.Visible;
            MoreMenuItem.Visibility = Visibility.Visible;
        }

        private void OnWhackClicked(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
