namespace ZENLELIX.Tools.Clients.SubnetViews
{
    /// <summary>
    /// Describes a message sent when the subnet enumerator subscription is acknowledged/turned OnSubnetEnumSuccess
    /// </summary>
    public class SubnetEnumeration
    {
        /// <summary>
        /// Transaction ID associated with the enumeration
        /// </summary>
        public uint TransID;

        /// <summary>
        /// Holds a list of IDs returned with the command
        /// </summary>
        public uint[] ViewIDs;

        /// <summary>
        /// Holds a list of names returned with the command
        /// </summary>
        public string[] ViewNames;

        /// <summary>
        /// Trigger  enum {None = 0, New = 1,  Deleted = 2, Renamed = 3}
        /// </summary>
        public uint Trigger;

        /// <summary>
        /// Number of subnets returned in the command
        /// </summary>
        public uint Count;

        /// <summary>
        /// Initializes to all zero elements
        /// </summary>
        public SubnetEnumeration()
        {
            // This constructor leaves ViewIDs and ViewNames null, so AddSubnet, RemoveSubnet,
            // RenameSubnet and LatestResult fail on such an instance until arrays are set.
            TransID = 99999;
            // Count must stay equal to the array lengths; LatestResult indexes both arrays up to
            // Count.
            Count = 0;
            // Trigger 0 means no change.
            Trigger = 0;
        }

        /// <summary>
        /// Populates the SunbetEnumeration from the MsdTransEventArgs
        /// </summary>
        /// <param name="args"></param>
        public SubnetEnumeration(Messaging.MsgTransEventArgs args)
        {
            //move the message to the body
            args.msg.SetPositionToBody();

            //get the transaction
            TransID = args.msg.ReadUInt31();

            //get the trigger enum
            Trigger = args.msg.ReadUInt31();

            //get the count
            Count = args.msg.ReadUInt31();

            //collect the elements as they are read from the message
            System.Collections.Generic.List<uint> theIDs = new System.Collections.Generic.List<uint>();
            // IDs and names are read interleaved per entry, so index i in both arrays describes
            // the same view.
            System.Collections.Generic.List<string> theNames = new System.Collections.Generic.List<string>();

            //get the individual elements
            for (uint i = 0; i < Count; i++)
            {
                // The ID must be read before the name to follow the message layout.
                theIDs.Add(args.msg.ReadUInt31());
                // The name is variable length and must be read after its ID.
                theNames.Add(args.msg.ReadUnicodeString());
            }

            //size the array appropriately
            ViewIDs = theIDs.ToArray();
            // Both arrays hold Count entries, keeping them parallel.
            ViewNames = theNames.ToArray();
        }

        /// <summary>
        /// Finds the last member variable corresponding to the TransID
        /// </summary>
        /// <returns></returns>
        public string LatestResult()
        {
            // Example: TransID 5, Trigger 1, Count 2 gives three header lines and then two
            // tab-indented ID/name lines.
            string theResult = "Transaction ID : " + TransID.ToString()
                                  + "\r\nTrigger Value (1=new/add, 2=delete, 3=rename) : " + Trigger
                                  + "\r\nCount : " + Count + "\r\n";

            // Relies on Count not exceeding the array lengths, or indexing throws.
            for (int i = 0; i < Count; i++)
            {
                // Entries are appended in array order.
                theResult += "\r\n\tSubnet/View ID : " + ViewIDs[i].ToString()
                    + "\tName : " + ViewNames[i];
            }

            // Strings are joined by repeated concatenation, so cost grows with the square of
            // Count.
            return theResult;
        }

        /// <summary>
        /// Adds a subnet element to the member variable
        /// </summary>
        /// <param name="theTransID"></param>
        /// <param name="theSubnetID"></param>
        /// <param name="theSubnetName"></param>
        public void AddSubnet(uint theTransID, uint theSubnetID, string theSubnetName)
        {
            //first check to see if the transaction is the right one for the enumeration
            if (TransID == theTransID)
            {
                //temp the arrays
                uint[] tempIDs = new uint[ViewIDs.Length + 1];
                // Both arrays grow together to keep IDs and names parallel.
                string[] tempNames = new string[ViewNames.Length + 1];

                //add the old elements
                for (uint i = 0; i < ViewIDs.Length; i++)
                {
                    // The old entries keep their positions; the new one goes at the end.
                    tempIDs[i] = ViewIDs[i];
                    // Names are copied at the same index as their IDs.
                    tempNames[i] = ViewNames[i];
                }
                //add the new elements
                tempIDs[ViewIDs.Length] = theSubnetID;
                // Duplicate IDs are not checked, so adding an existing ID leaves it listed twice.
                tempNames[ViewNames.Length] = theSubnetName;

                //set the old arrays to the new arrays
                ViewIDs = tempIDs;
                // Count is incremented below to match the new length.
                ViewNames = tempNames;

                //and increment the count
                Count++;
            }
        }

        /// <summary>
        /// Removes a subnet from the member variable
        /// </summary>
        /// <param name="theTransID"></param>
        /// <param name="theSubnetID"></param>
        public void RemoveSubnet(uint theTransID, uint theSubnetID)
        {
            //first check to see if the transaction is the right one for the enumeration
            if (TransID == theTransID && System.Array.IndexOf(ViewIDs, theSubnetID) >= 0)
            {
                //temp the arrays
                uint[] tempIDs = new uint[ViewIDs.Length - 1];
                // Both arrays shrink by exactly one, for the match found above.
                string[] tempNames = new string[ViewNames.Length - 1];

                //copy the arrays but exclude the deleted element
                uint tempCount = 0;
                // Example: IDs {4,7,9} removing 7 gives {4,9}; indexes after the match shift left
                // by tempCount.
                for (uint i = 0; i < ViewIDs.Length; i++)
                {
                    // Only the first match shifts later entries left; tempCount is set to 1, not
                    // incremented.
                    if (ViewIDs[i] != theSubnetID)
                    {
                        // Before the match tempCount is 0, so entries keep their index.
                        tempIDs[i - tempCount] = ViewIDs[i];
                        // Names are shifted in step with their IDs.
                        tempNames[i - tempCount] = ViewNames[i];
                    }
                    else
                    {
                        // Setting rather than incrementing means a second match does not shift
                        // further.
                        tempCount = 1;
                    }
                }

                //set the old arrays to the new arrays
                ViewIDs = tempIDs;
                // Count is decremented below to match.
                ViewNames = tempNames;

                //and decrement the count
                Count--;
            }
        }

        /// <summary>
        /// Renames a subnet to the specified value
        /// </summary>
        /// <param name="theTransID"></param>
        /// <param name="theSubnetID"></param>
        /// <param name="theNewSubnetName"></param>
        public void RenameSubnet(uint theTransID, uint theSubnetID, string theNewSubnetName)
        {
            //first check to see if the transaction is the right one for the enumeration
            if (TransID == theTransID)
            {
                //now rename the correct subnet
                for (uint i = 0; i < ViewIDs.Length; i++)
                {
                    // Every entry with this ID is renamed, not just the first.
                    if (ViewIDs[i] == theSubnetID)
                    {
                        // Only the name changes; the ID and position stay the same.
                        ViewNames[i] = theNewSubnetName;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Event arg class for subnet view enumerator
    /// </summary>
    public class SubnetListEventArgs : System.EventArgs
    {
        /// <summary>
        /// Contains the subnet that was acknowledged
        /// </summary>
        public SubnetEnumeration theSubEnum { get; set; }
    }
    /// <summary>
    /// Event arg class for XML event type that return XML
    /// </summary>
    public class XMLEventArgs : System.EventArgs
    {
        /// <summary>
        /// XML string returned by monitor and enumBmpMap
        /// </summary>
        public string theXML { get; set; }

        /// <summary>
        /// Sets the XML for the event arg class
        /// </summary>
        public XMLEventArgs(string inputXML)
        {
            // The XML is stored as received, without parsing.
            theXML = inputXML;
        }
    }
    /// <summary>
    /// A device of a subnet view's map, as the map notification lists it
    /// </summary>
    public class SubnetDevice
    {
        /// <summary>
        /// Device type (LgrNetDeviceType)
        /// </summary>
        public uint Type;

        /// <summary>
        /// Device ID in the network map
        /// </summary>
        public uint ID;

        /// <summary>
        /// Device name
        /// </summary>
        public string Name;

        /// <summary>
        /// Depth of the device in the subnet
        /// </summary>
        public uint Level;
    }
    /// <summary>
    /// The devices of a subnet view, in map order
    /// </summary>
    public class Subnet
    {
        /// <summary>
        /// Devices of the subnet
        /// </summary>
        public System.Collections.Generic.List<SubnetDevice> Devices = new System.Collections.Generic.List<SubnetDevice>();

        /// <summary>
        /// True once the map was received from the server
        /// </summary>
        public bool Map;
    }
    /// <summary>
    /// Event arg class for the subnet view mapper
    /// </summary>
    public class SubnetEventArgs : System.EventArgs
    {
        /// <summary>
        /// Contains the subnet that was mapped
        /// </summary>
        public Subnet theSubnet { get; set; }
    }
}
