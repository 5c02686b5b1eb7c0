using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace SuperShootEmUp2
{
    /// <summary>
    /// Sends a form request (application/x-www-form-urlencoded) to the site and raises
    /// <see cref="ResponseComplete"/> on the UI thread with the answer.
    /// </summary>
    public class Comms
    {
        #region Workspace Variables
        private static readonly HttpClient _client = new HttpClient();

        private Uri _address;
        private string _method;
        private bool _synchronous;
        private KeyValuePair<string, string>[] _fields;
        #endregion // Workspace Variables

        #region Events
        /// <summary>
        /// Raised on the UI dispatcher when the answer has arrived. A failed request raises nothing.
        /// </summary>
        public event HttpResponseCompleteEventHandler ResponseComplete;
        #endregion // Events

        #region Constructor
        /// <summary>
        /// Prepares a request with the given method and form fields to the given address.
        /// </summary>
        public Comms(Uri address, string method, bool synchronous, params KeyValuePair<string, string>[] fields)
        {
            _address = address;
            _method = method;
            _synchronous = synchronous;
            _fields = fields;
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Sends the request without blocking (or, when synchronous, waits for the answer); the
        /// tag comes back in the <see cref="HttpResponseCompleteEventArgs"/>.
        /// </summary>
        public void Execute(object tag)
        {
            Task task = Task.Run(() => Send(tag));
            if (_synchronous)
            {
                task.Wait();
            }
        }
        #endregion // Public Methods

        #region Private Methods
        private async Task Send(object tag)
        {
            string response;
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(_method), _address))
                {
                    request.Content = new FormUrlEncodedContent(_fields);
                    using (HttpResponseMessage answer = await _client.SendAsync(request))
                    {
                        answer.EnsureSuccessStatusCode();
                        response = await answer.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // No server, a refusal, an error status or an address that cannot be sent: the
                // request is dropped and nothing is raised.
                Debug.WriteLine("Comms: " + _address + " failed: " + ex.Message);
                return;
            }

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (ResponseComplete != null) { ResponseComplete(new HttpResponseCompleteEventArgs(response, tag)); }
            });
        }
        #endregion // Private Methods
    }
}
