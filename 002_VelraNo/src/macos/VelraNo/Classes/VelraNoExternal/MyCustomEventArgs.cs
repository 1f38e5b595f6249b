/*
 * Event argument type that pairs a text message with an integer value, both set in the constructor
 * and still settable afterward.
 */
using System;

namespace VelraNo.EventBinders {
    public class MyCustomEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int Value { get; set; }

        public MyCustomEventArgs(string message, int value)
        {
            Message = message;
            Value = value;
        }
    }
}
