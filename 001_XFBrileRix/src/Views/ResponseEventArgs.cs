/*
 * Event data built by one of three constructors: a numeric id, an id with a request message, or a
 * string parameter; fields a constructor doesn't set keep their defaults.
 */
using System;

namespace XF_BrileRix.Views
{
    public class ResponseEventArgs : EventArgs
    {
        public long Id { get; set; }
        public string Parameter { get; set; }
        public object ParameterObject { get; set; }
        public BrilerixTcpMessage Request { get; set; }

        public ResponseEventArgs(long id)
        {
            Id = id;
        }

        public ResponseEventArgs(long id, BrilerixTcpMessage request)
        {
            Id = id;
            Request = request;
        }

        /// <summary>
        /// Id stays 0 here, so handlers can't tell this from an id of zero.
        /// </summary>
        public ResponseEventArgs(string parameter)
        {
            Parameter = parameter;
        }
    }
}
