/*
 * Shows a progress window whose state is set by XML commands that arrive through the communication
 * framework, not by calls from its own code. The window exposes Percent, Message and
 * ProgressVisibility as dependency properties for its XAML to bind. On construction it starts a
 * ProgressDialogServer on the "vseprogress:command" point. That server reads each "refresh"
 * message's optional attributes in a fixed order and passes every change to the window's UI thread
 * through its Dispatcher, so the handler thread never touches the window directly. The cancel
 * button only sets the public cancel flag.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using FrameWork.Communication3.CLR;



namespace VSE
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// Registered with a null default but given no CLR wrapper, so it is reached only through
        /// GetValue/SetValue or XAML.
        /// </summary>
        public static readonly DependencyProperty ParentProcessNameProperty = DependencyProperty.Register(
     "ParentProcessName", typeof(string), typeof(ProgressDialog), new UIPropertyMetadata(null));

        /// <summary>
        /// Set to true by the cancel button and never reset in this class, so once set it stays set
        /// for the window's lifetime.
        /// </summary>
        public bool cancel = false;

        /// <summary>
        /// Written from a refresh message's "value" attribute exactly as parsed; no clamping to a
        /// range happens here.
        /// </summary>
        public static readonly DependencyProperty PercentProperty = DependencyProperty.RegisterAttached("Percent", typeof(double), typeof(ProgressDialog),
           new UIPropertyMetadata(0.0));
        public double Percent
        {
            get { return (double)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.RegisterAttached("Message", typeof(string), typeof(ProgressDialog),
   new UIPropertyMetadata("Working..."));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Visible by default; a refresh message with hasprogress="false" collapses it.
        /// </summary>
        public static readonly DependencyProperty ProgressVisibilityProperty = DependencyProperty.RegisterAttached("ProgressVisibility", typeof(Visibility), typeof(ProgressDialog),
   new UIPropertyMetadata(Visibility.Visible));
        public Visibility ProgressVisibility
        {
            get { return (Visibility)GetValue(ProgressVisibilityProperty); }
            set { SetValue(ProgressVisibilityProperty, value); }
        }




        ProgressDialogServer m_server;

        public ProgressDialog()
        {
            InitializeComponent();
            // Created in the constructor, so commands are accepted as soon as the window exists,
            // even before it is first shown.
            m_server = new ProgressDialogServer(this, "vseprogress:command");
        }


        private void CancelClick(object sender, RoutedEventArgs e)
        {
            cancel = true;
        }

    }

    public class ProgressDialogServer : CommunicationsServerInterface
    {
        ProgressDialog m_dialog;
        Server m_server;

        public ProgressDialogServer(ProgressDialog pd, string frameCommPoint)
        {
            m_dialog = pd;
            m_server = new Server(frameCommPoint, this);
        }
        /// <summary>
        /// Accepts only a root element named "refresh" and returns on any other name. Each
        /// attribute is optional and handled on its own, and a value that fails to parse is
        /// skipped. For example, &lt;refresh value="42.5" message="Copying" show="true"/&gt; sets
        /// Percent to 42.5, then sets Message, then shows the window.
        /// </summary>
        public override void ProcessXml(Xml p_msg)
        {
            // Serialises handling, so the updates from one message are never interleaved with
            // those of another.
            lock (this)
            {
                // XElement.Parse throws on malformed text, and nothing in this method catches it.
                var messageElement = System.Xml.Linq.XElement.Parse(p_msg.GetDataString());
                if (messageElement.Name != "refresh") return;

                if (messageElement.Attribute("value") != null)
                {
                    double percent;
                    // Invariant culture makes "42.5" parse the same way whatever the machine's
                    // locale is.
                    if (double.TryParse(messageElement.Attribute("value").Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out percent))
                    {

                      // Invoke is synchronous, so this thread waits here while the UI thread
                      // applies the change.
                      m_dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                          new Action(() => {
                                  m_dialog.Percent = percent;
                          }));
                    }
                }

                if (messageElement.Attribute("title") != null)
                {
                    m_dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(() => {
                                m_dialog.Title = messageElement.Attribute("title").Value;
                        }));
                }

                if (messageElement.Attribute("message") != null)
                {
                    m_dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(() => {
                                m_dialog.Message = messageElement.Attribute("message").Value;
                        }));
                }

                if (messageElement.Attribute("hasprogress") != null)
                {
                    bool tempbool;
    
                    // Boolean.TryParse accepts only "true" or "false", ignoring case and
                    // surrounding white space; any other text leaves visibility unchanged.
                    if (Boolean.TryParse(messageElement.Attribute("hasprogress").Value, out tempbool))
                    {
                        m_dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                m_dialog.ProgressVisibility = tempbool ? Visibility.Visible : Visibility.Collapsed;
                            }));
                    }
                }

                if (messageElement.Attribute("hascancel") != null)
                {
                    bool tempbool;

                    if (Boolean.TryParse(messageElement.Attribute("hascancel").Value, out tempbool))
                    {
                        m_dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                m_dialog.CancelButton.Visibility = tempbool ? Visibility.Visible : Visibility.Collapsed;
                            }));
                    }
                }


                // Handled after the state attributes, so a window shown by this message already
                // displays the new values.
                if (messageElement.Attribute("show") != null)
                {
                    bool tempbool;

                    if (Boolean.TryParse(messageElement.Attribute("show").Value, out tempbool))
                    {
                        m_dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                if (tempbool)
                                {
                                    try
                                    {
                                        // Makes the window take activation when it appears.
                                        m_dialog.ShowActivated = true;
                                        m_dialog.Show();

                                    }
                                    catch
                                    {}
                                }
                                else
                                {
                                    try
                                    {
                                    m_dialog.Hide();
                                    }
                                    catch
                                    {}
                                }
                            }));
                    }
                }


                // Checked last, so a single message can apply its other changes and then close the
                // window.
                if (messageElement.Attribute("exit") != null)
                {
                    bool tempbool;

                    if (Boolean.TryParse(messageElement.Attribute("exit").Value, out tempbool))
                    {
                        m_dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                if (tempbool)
                                {

                                     m_dialog.Close();
                                }
                            }));
                    }
                }


            }
        }

    }
}
