using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// The remote computer's health data during a session: the static system data of pipe
    /// message 2006 and, once a second, the latest live data (2007) that the main window queues
    /// for this host. Entries of other hosts stay in the shared queue.
    /// </summary>
    public partial class HealthDataWindow : Window
    {
        private readonly string m_hostDesc;
        private readonly Queue<_Jqueue> m_jsonQueue;
        private readonly DispatcherTimer m_readTimer = new DispatcherTimer();

        public HealthDataWindow(string hostDesc, ref Queue<_Jqueue> jsonQueue, string staticData, char osType)
        {
            InitializeComponent();
            m_hostDesc = hostDesc;
            m_jsonQueue = jsonQueue;
            Title = "System Info - " + hostDesc;
            HostText.Text = hostDesc + " (OS type " + osType + ")";
            StaticText.Text = FormatJson(staticData);

            m_readTimer.Interval = TimeSpan.FromSeconds(1);
            m_readTimer.Tick += ReadTimer_Tick;
            m_readTimer.Start();
        }

        private void ReadTimer_Tick(object sender, EventArgs e)
        {
            string latest = null;
            try
            {
                lock (m_jsonQueue)
                {
                    int count = m_jsonQueue.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _Jqueue item = m_jsonQueue.Dequeue();
                        if (item.m_host == m_hostDesc)
                            latest = item.m_json;
                        else
                            m_jsonQueue.Enqueue(item);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("HealthData : reading queue failed " + ex.Message);
            }
            if (latest != null)
                LiveText.Text = FormatJson(latest);
        }

        /// <summary>A JSON object as "name: value" lines (nested ones indented); other text as it is.</summary>
        private static string FormatJson(string json)
        {
            try
            {
                object parsed = new JavaScriptSerializer().DeserializeObject(json);
                if (parsed is Dictionary<string, object>)
                {
                    StringBuilder text = new StringBuilder();
                    AppendValue(text, (Dictionary<string, object>)parsed, "");
                    return text.ToString();
                }
            }
            catch (Exception)
            {
            }
            return json;
        }

        private static void AppendValue(StringBuilder text, Dictionary<string, object> values, string indent)
        {
            foreach (KeyValuePair<string, object> value in values)
            {
                if (value.Value is Dictionary<string, object>)
                {
                    text.AppendLine(indent + value.Key + ":");
                    AppendValue(text, (Dictionary<string, object>)value.Value, indent + "  ");
                }
                else if (value.Value is IEnumerable && !(value.Value is string))
                {
                    List<string> items = new List<string>();
                    foreach (object item in (IEnumerable)value.Value)
                        items.Add(Convert.ToString(item));
                    text.AppendLine(indent + value.Key + ": " + string.Join(", ", items));
                }
                else
                {
                    text.AppendLine(indent + value.Key + ": " + Convert.ToString(value.Value));
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            m_readTimer.Stop();
        }
    }
}
