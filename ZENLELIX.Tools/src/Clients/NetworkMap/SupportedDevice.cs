using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using ZENLELIX.Tools.Errors;

namespace ZENLELIX.Tools.Clients.NetworkMap
{
    /// <summary>
    /// This class allows users to query anchor and dependant device information
    /// This information is queried by the LoggerNetApplication via the QueryDeviceCompatibility function,
    /// which queries the DeviceCompatLib. Specifically, interface functions from the DeviceSupportedList.cpp
    /// </summary>
    public class SupportedDevice
    {

        uint _slotsCount;
        /// <summary>
        /// Each inner list is one slot. It holds one ChildDevice per allowed child type, and all of
        /// them share the same count and depth limits.
        /// </summary>
        List<List<ChildDevice>> _slot = new List<List<ChildDevice>>();
        List<LgrNetDeviceType> _disallowedDescendants;
        List<LgrNetDeviceType> _parents;

        /// <summary>
        /// The possible parents of this class device.
        /// </summary>
        public ReadOnlyCollection<LgrNetDeviceType> Parents { get { return _parents.AsReadOnly(); } }

        /// <summary>
        /// The slots themselves.
        /// </summary>
        public ReadOnlyCollection<List<ChildDevice>> Slot { get { return _slot.AsReadOnly(); } }

        /// <summary>
        /// The list of disallowed descedants, or disallowed children of this device.
        /// </summary>
        public ReadOnlyCollection<LgrNetDeviceType> DisallowedDescendants { get { return _disallowedDescendants.AsReadOnly(); } }

        /// <summary>
        /// All of the potential children of the parent device.
        /// </summary>
        public ReadOnlyCollection<ChildDevice> AllSlotDevices
        {
            get
            {
                List<ChildDevice> childrenPossible = new List<ChildDevice>();
                // With no slots this returns an empty collection, never null. A child type listed
                // in several slots appears once per slot.
                if (Slot.Count > 0)
                {
                    childrenPossible = new List<ChildDevice>();
                    foreach (var childDeviceList in Slot)
                    {
                        childrenPossible.AddRange(childDeviceList); 
                    }
                }
                return childrenPossible.AsReadOnly();
            }

        }

        /// <summary>
        /// The device type of this device.
        /// </summary>
        public LgrNetDeviceType DeviceType { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="disallowedDescendants"></param>
        /// <param name="slotsCount"></param>
        /// <param name="devType"></param>
        public SupportedDevice(List<LgrNetDeviceType> disallowedDescendants, uint slotsCount, LgrNetDeviceType devType)
        {
            // The caller's list is copied, so later changes to that list do not affect this
            // device. Passing null throws.
            _disallowedDescendants = new List<LgrNetDeviceType>(disallowedDescendants.ToArray());
            // The slot count is stored but never checked against the number of slots added with
            // Add.
            _slotsCount = slotsCount;
            this.DeviceType = devType;
            _parents = new List<LgrNetDeviceType>();
        }
        /// <summary>
        /// This function is referring to adding a slot, and adding all of its "canHave" logic.
        /// This is tricky to interpret, please follow documentation strictly.
        /// </summary>
        /// <param name="allowedChildTypes"></param>
        /// <param name="numAllowed"></param>
        /// <param name="maxDepth"></param>
        public List<ChildDevice> Add(HashSet<LgrNetDeviceType> allowedChildTypes, uint numAllowed, uint maxDepth)
        {
            List<ChildDevice> devicesList = new List<ChildDevice>();

            // Child types that are not in DeviceSupport.LoggerDeviceTypes are silently dropped. If
            // none remain, an empty slot is still added.
            List<LgrNetDeviceType> inters = allowedChildTypes.Intersect(DeviceSupport.LoggerDeviceTypes).ToList();

            foreach (var item in inters)
            {
                devicesList.Add(new ChildDevice(item, numAllowed, maxDepth));
            }
            _slot.Add(devicesList);
            return devicesList;
        }

        /// <summary>
        /// This function handles the logic of connecting the current device as a possible parent of a child device
        /// (made possible by the constructor being the qualifier, if this device can have a child device).
        /// </summary>
        /// <param name="device">This is the device that your device can have. This is tricky though, your device may be able to have a station monitor as a slot
        /// device, but only when the station monitor wants to be that child. The SerialServer device must be attached to a TXRXDevice in order to be added
        /// as a slot device, for instance</param>
        public void DoParentCheck(SupportedDevice device)
        {
            // This device's type is added to the checked device's Parents once for each slot
            // that holds the checked device's type, so Parents can contain the same type more
            // than once.
            foreach (var child in AllSlotDevices)
            {
                if (device.DeviceType.Equals(child.DevType))
                {
                    device._parents.Add(this.DeviceType);
                }
            }
        }
    }

}
