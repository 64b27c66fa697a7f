/*
 * Base comms parser holding the latest received text and a timeout in milliseconds, 1500 by
 * default. Setting ReceivedString stores the text and immediately calls the virtual
 * ParseReceivedString, which does nothing here; decoding comes only from an override.
 */
using System.IO.Ports;
using System.Windows;


namespace IxnoLio
{
    public class ReceivedCommsStringParser
    {
        private const double RatemeterNoCommsTimeoutmS = 1500; // allows for ratemeters that take longer than 750 ms to reply

        private double commsTimeoutmS = RatemeterNoCommsTimeoutmS;

        public double CommsTimeoutmS
        {
            get
            
                { return commsTimeoutmS;}

            set
            { commsTimeoutmS = value; }
        }

        private string receivedString;

        public string ReceivedString
        {
            get { return receivedString; }

            set { 
                receivedString = value;
                ParseReceivedString();
            }


        }

        public virtual void ParseReceivedString()
        {
        }



    }

}
