using System;

namespace SuperShootEmUp2
{
    /// <summary>
    /// Handler for the answer to a <see cref="Comms"/> request.
    /// </summary>
    public delegate void HttpResponseCompleteEventHandler(HttpResponseCompleteEventArgs e);

    /// <summary>
    /// The answer to a <see cref="Comms"/> request.
    /// </summary>
    public class HttpResponseCompleteEventArgs : EventArgs
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the text of the response.
        /// </summary>
        public string Response { get; set; }

        /// <summary>
        /// Gets or sets the object passed to <see cref="Comms.Execute"/>.
        /// </summary>
        public object Tag { get; set; }

        #endregion Public properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpResponseCompleteEventArgs"/> class.
        /// </summary>
        public HttpResponseCompleteEventArgs(string response, object tag)
        {
            this.Response = response;
            this.Tag = tag;
        }
        #endregion Constructors
    }
}
