/*
 * Event data carrying a list of EndpointInfo entries, empty by default.
 */
using System;
using System.Collections.Generic;
using CCI_Library;

namespace DorraRix
{
    public class MotorListEventArgs : EventArgs
    {
        public List<EndpointInfo> payload { get; set; }
        public MotorListEventArgs()
        {
            payload = new List<EndpointInfo>();
        }

        /// <summary>
        /// The given list is kept by reference, not copied.
        /// </summary>
        public MotorListEventArgs(List<EndpointInfo> payload)
        {
            this.payload = payload;
        }
    }
}
