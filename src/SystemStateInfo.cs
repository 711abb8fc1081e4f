/*
 * Snapshot of host memory figures and an optional CPU percentage for the component state report.
 * The nested MemoryStatus copies eight fields from either a MemoryMeter.MemoryStatus or another
 * MemoryStatus, leaving them zero when given null, so neither constructor leaves MemoryStatusInfo
 * null. ToStrings writes an indented tree with byte counts scaled by toViewable, while ToString
 * gives a one-line summary of memory load and CPU.
 */
using Solrovia.Diagnostics;
using Solrovia.ResourceManagement;
using Solrovia.Management;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solrovia.ComponentState
{
   /// <summary>
   /// Defines a class providing system state information.
   /// </summary>
   [DataContract, System.Serializable]
   public class SystemStateInfo : IStateItem
   {
      /// <summary>
      /// Serializable copy of the memory figures; setters are private, so values come only from the
      /// two constructors or deserialization.
      /// </summary>
      [DataContract, System.Serializable]
      public class MemoryStatus
      {
         public MemoryStatus(MemoryMeter.MemoryStatus ms)
         {
            // A null source leaves every field at zero rather than throwing.
            if (ms == null)
               return;
            MemoryLoad = ms.dwMemoryLoad;
            TotalPhys = ms.ullTotalPhys;
            AvailPhys = ms.ullAvailPhys;
            TotalPageFile = ms.ullTotalPageFile;
            AvailPageFile = ms.ullAvailPageFile;
            TotalVirtual = ms.ullTotalVirtual;
            AvailVirtual = ms.ullAvailVirtual;
            AvailExtendedVirtual = ms.ullAvailExtendedVirtual;
         }

         /// <summary>
         /// Copy constructor; the second SystemStateInfo constructor uses it, so the item holds its
         /// own instance rather than the caller's.
         /// </summary>
         public MemoryStatus(MemoryStatus ms)
         {
            if (ms == null)
               return;
            MemoryLoad = ms.MemoryLoad;
            TotalPhys = ms.TotalPhys;
            AvailPhys = ms.AvailPhys;
            TotalPageFile = ms.TotalPageFile;
            AvailPageFile = ms.AvailPageFile;
            TotalVirtual = ms.TotalVirtual;
            AvailVirtual = ms.AvailVirtual;
            AvailExtendedVirtual = ms.AvailExtendedVirtual;
         }

         /// <summary>
         /// Percentage copied from dwMemoryLoad; ToStrings and ToString append % to it.
         /// </summary>
         [DataMember]
         public uint MemoryLoad { get; private set; }

         /// <summary>
         /// Byte count, the unit toViewable assumes when scaling for display.
         /// </summary>
         [DataMember]
         public ulong TotalPhys { get; private set; }

         [DataMember]
         public ulong AvailPhys { get; private set; }

         [DataMember]
         public ulong TotalPageFile { get; private set; }

         [DataMember]
         public ulong AvailPageFile { get; private set; }

         [DataMember]
         public ulong TotalVirtual { get; private set; }

         [DataMember]
         public ulong AvailVirtual { get; private set; }

         [DataMember]
         public ulong AvailExtendedVirtual { get; private set; }
      }

      /// <summary>
      /// Constructor with initializer params.
      /// </summary>
      /// <param name="memoryStatus">MemoryMeter.MemoryStatus object containing memory information.</param>
      /// <param name="cpuUsage">Usage of the CPU.</param>
      public SystemStateInfo(MemoryMeter.MemoryStatus memoryStatus, int? cpuUsage)
      {
         // Always wraps the source in a new MemoryStatus, so a null argument yields an all-zero
         // status, not a null property.
         MemoryStatusInfo = new MemoryStatus(memoryStatus);
         CpuUsage = cpuUsage;
      }

      public SystemStateInfo(MemoryStatus memoryStatus, int? cpuUsage)
      {
         MemoryStatusInfo = new MemoryStatus(memoryStatus);
         CpuUsage = cpuUsage;
      }

      /// <summary>
      /// Object containing memory information.
      /// </summary>
      [DataMember]
      public MemoryStatus MemoryStatusInfo { get; private set; }

      /// <summary>
      /// Usage of the CPU (percentage).
      /// </summary>
      [DataMember]
      public int? CpuUsage { get; private set; }

      /// <summary>
      /// Adds the lines describing this object to the list.
      /// </summary>
      public void ToStrings(IList<string> list, int level)
      {
         // Show overall system state.
         list.Add(StateItem.GetPadding(level) + ResourceManager.GetString("ComponentState_SystemInfo"));

         // Guards instances whose MemoryStatusInfo is null, which neither constructor produces.
         if (MemoryStatusInfo != null)
         {
            // Show memory status information.
            list.Add(StateItem.GetPadding(level + 1) + ResourceManager.GetString("ComponentState_MemoryInfo"));
            // Memory lines sit two levels below the header; load prints as a percentage, e.g. 42
            // gives 42%.
            list.Add(StateItem.GetPadding(level + 2) +
               StateItem.NameAndValue(ResourceManager.GetString("ComponentState_MemoryLoad"),
                  MemoryStatusInfo.MemoryLoad + "%"));
            list.Add(StateItem.GetPadding(level + 2) +
               StateItem.NameAndValue(ResourceManager.GetString("ComponentState_MemoryTotalPhysical"),
                  toViewable(MemoryStatusInfo.TotalPhys)));
            list.Add(StateItem.GetPadding(level + 2) +
               StateItem.NameAndValue(ResourceManager.GetString("ComponentState_MemoryAvailablePhysical"),
                  toViewable(MemoryStatusInfo.AvailPhys)));
            list.Add(StateItem.GetPadding(level + 2) +
               StateItem.NameAndValue(ResourceManager.GetString("ComponentState_MemoryTotalPageFile"),
                  toViewable(MemoryStatusInfo.TotalPageFile)));
            list.Add(StateItem.GetPadding(level + 2) +
               StateItem.NameAndValue(ResourceManager.GetString("ComponentState_MemoryAvailablePageFile"),
                  toViewable(MemoryStatusInfo.AvailPageFile)));
            list.Add(StateItem.GetPadding(level + 2) +
               StateItem.NameAndValue(ResourceManager.GetString("ComponentState_MemoryTotalVirtual"),
                  toViewable(MemoryStatusInfo.TotalVirtual)));
            list.Add(StateItem.GetPadding(level + 2) +
               StateItem.NameAndValue(ResourceManager.GetString("ComponentState_MemoryAvailableVirtual"),
                  toViewable(MemoryStatusInfo.AvailVirtual)));
            list.Add(StateItem.GetPadding(level + 2) +
               StateItem.NameAndValue(
                  ResourceManager.GetString("ComponentState_MemoryAvailableExtendedVirtual"),
                  toViewable(MemoryStatusInfo.AvailExtendedVirtual)));
         }

         // The CPU line sits one level below the header and is left out when no reading was
         // supplied; it joins label and value with = directly rather than through NameAndValue.
         if (CpuUsage.HasValue)
            list.Add(StateItem.GetPadding(level + 1) + ResourceManager.GetString("ComponentState_CpuUsage") + "=" +
               CpuUsage + "%");
      }//ToStrings

      public override string ToString()
      {
         string memoryString = string.Empty;
         if (MemoryStatusInfo != null)
            memoryString = ResourceManager.GetString("ComponentState_MemoryLoad") + "=" + MemoryStatusInfo.MemoryLoad + "%";

         string cpuUsageString = string.Empty;
         if (CpuUsage.HasValue)
            cpuUsageString = ResourceManager.GetString("ComponentState_CpuUsage") + "=" + CpuUsage + "%";

         // Joins with one space even when a part is empty, so with no CPU value the result ends in
         // a space.
         return string.Join(" ", new string[] { memoryString, cpuUsageString });
      }//ToString

      /// <summary>
      /// Powers-of-1000 scaling with truncating integer division: 999 gives "999 B", 1500 gives "1
      /// KB", 2500000000 gives "2 GB", and 0 gives "0" with no unit.
      /// </summary>
      static string toViewable(ulong value)
      {
         if (value == 0)
            return "0";
         if (value < 1000)
            return value + " B";
         if (value < 1000000)
            return (value / 1000) + " KB";
         if (value < 1000000000)
            return (value / 1000000) + " MB";

         return (value / 1000000000) + " GB";
      }
   }//SystemStateInfo
}
