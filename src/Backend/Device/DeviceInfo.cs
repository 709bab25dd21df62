using System;
using System.Collections.Generic;
using NLog;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Storage;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device
{
    // Data class, therefore it is possible to assign it from Json...
  [Serializable]
  public class DeviceInfoData
  {
      public ConnectionInterface Interface;
      public string              Address;
      public string              Manufacturer;
      public string              Name;
      public List<SydenorAttribute> SupportedAttributes;
      public DeviceSourceType    SupportedSourceTypes;

      [Obsolete("Do not use, replaced by DeviceSourceType.RunningControllable and DeviceSourceType.CyclingControllable")]
      public bool SupportResistanceControl;
  }
  /// <summary>
  ///     Data transfer and identification class with Bluetooth device
  ///     address
  /// </summary>
  public sealed class DeviceInfo : IDataSerializable<DeviceInfoData>
  {
      private static readonly ILogger Log = SydenorLogger.GetLogger();

      private readonly HashSet<SydenorAttribute> supportedAttributes;

      /// <summary>
      /// Creates new DeviceInfo instance
      /// </summary>
      /// <param name="connectionInterface"> Connection interface for device </param>
      /// <param name="address"> Address unique to device </param>
      /// <param name="name"> Device name </param>
      /// <param name="attributes"> Set of supported attributes (services) </param>
      /// <param name="supportedSourceTypes">Device sensors it provides.</param>
      /// <param name="manufacturer"> Device manufacturer</param>
      private DeviceInfo(ConnectionInterface connectionInterface, string address, string name,
                         HashSet<SydenorAttribute> attributes, DeviceSourceType supportedSourceTypes, string manufacturer)
      {
          Interface = connectionInterface;
          Address = address;
          Name = name;
          SupportedSourceTypes = supportedSourceTypes; 
          // A null set becomes empty, so SupportedAttributes never returns null.
          supportedAttributes = attributes ?? new HashSet<SydenorAttribute>();
          Manufacturer = manufacturer;
      }

      public ConnectionInterface Interface { get; }

      public string Address { get; }

      public string Name { get; }
      
      public string Manufacturer { get; }

      /// <summary>
      /// Set of supported device functionalities
      /// </summary>
      public IEnumerable<SydenorAttribute> SupportedAttributes => supportedAttributes;

      /// <summary>
      /// Device sensor it provides.
      /// </summary>
      public DeviceSourceType SupportedSourceTypes { get; private set; }

      /// <summary>
      /// Creates a new <see cref="DeviceInfo"/> instance by merging an existing with a new. By merging we mean combining supported attribute and other fields.
      /// </summary>
      /// <param name="current">the existing info</param>
      /// <param name="other">the new info</param>
      /// <returns>a new instance defined as union of both arguments</returns>
      /// <exception cref="ArgumentException">if the <see cref="Interface"/> or <see cref="Address"/> or both of the arguments don't match</exception>
      public static DeviceInfo Merge(DeviceInfo current, DeviceInfo other)
      {
          if (current == null)
          {
              // Null on either side returns the other instance itself, not a copy.
              return other;
          }

          if (other == null)
          {
              return current;
          }

          if (current.Interface != other.Interface || current.Address != other.Address)
          {
              throw new ArgumentException("Both arguments' Interface and Address must match");
          }

          // This set belongs to current and is changed in place, so current also gains other's
          // attributes.
          var attributes = current.supportedAttributes ?? new HashSet<SydenorAttribute>();
          attributes.UnionWith(other.supportedAttributes);

          return new DeviceInfoBuilder(current.Interface, current.Address)
                    .Name(string.IsNullOrEmpty(other.Name) ? current.Name : other.Name)
                    .Manufacturer(string.IsNullOrEmpty(other.Manufacturer) ? current.Manufacturer : other.Manufacturer)
                    .AddAttributes(attributes)
                    .AddSourceTypes(current.SupportedSourceTypes | other.SupportedSourceTypes)
                    .Build();
      }

      public DeviceInfoData ToData()
      {
          return new DeviceInfoData
                 {
                     Address = Address,
                     Interface = Interface,
                     Name = Name,
                     Manufacturer = Manufacturer,
                     SupportedAttributes = new List<SydenorAttribute>(supportedAttributes),
                     SupportedSourceTypes = SupportedSourceTypes
                 };
      }

      /// <summary>
      /// Identity is the address alone: infos with the same address on different interfaces are
      /// equal and hash the same.
      /// </summary>
      private bool Equals(DeviceInfo other)
      {
          return Address == other.Address;
      }

      public override bool Equals(object obj)
      {
          if(obj is null) return false;
          if(ReferenceEquals(this, obj)) return true;
          if(obj.GetType() != GetType()) return false;
          return Equals((DeviceInfo) obj);
      }

      public override int GetHashCode()
      {
          return Address == null ? 0 : Address.GetHashCode();
      }

      /// <summary>
      /// To build new instance <see cref="DeviceInfo"/>
      /// </summary>
      public class DeviceInfoBuilder
      {
          private readonly HashSet<SydenorAttribute> attributes = new HashSet<SydenorAttribute>();
          private readonly ConnectionInterface cInterface;
          private readonly string address;
          private DeviceSourceType sourceTypes;
          private string name;
          private string manufacturer;

          public DeviceInfoBuilder(ConnectionInterface cInterface, string address)
          {
              // Rejects integer values cast to ConnectionInterface that are not named members.
              if (!EnumUtils<ConnectionInterface>.IsDefined(cInterface))
              {
                  throw new ArgumentOutOfRangeException("cInterface", "Invalid value for connection interface");
              }

              this.cInterface = cInterface;
              // A null address throws, so a BlePeripheralInfo with no address, or a null one,
              // fails here too.
              this.address = address ?? throw new ArgumentNullException("address", "Address can not be null");
          }


          public DeviceInfoBuilder(ConnectionInterface cInterface, BlePeripheralInfo info)
                  : this(cInterface, info?.Address)
          {
              Name(info?.Name);
          }
          
          public DeviceInfoBuilder(ConnectionInterface cInterface, AntChannelId channelId)
                  : this(cInterface, channelId.ToString())
          {
          }

          /// <summary>
          /// To build instance of <see cref="DeviceInfo"/> from <see cref="DeviceInfoData"/>
          /// </summary>
          /// <param name="data"> Data </param>
          public DeviceInfoBuilder(DeviceInfoData data) : this(data.Interface, data.Address)
          {
              if (data == null)
              {
                  throw new ArgumentNullException("data", "Passed DeviceInfoData instance can not be null");
              }

              Name(data.Name);
              Manufacturer(data.Manufacturer);
              AddAttributes(data.SupportedAttributes);
              AddSourceTypes(data.SupportedSourceTypes);
          }

          /// <summary>
          /// Set device name, filtering out invalid character.
          /// </summary>
          public DeviceInfoBuilder Name(string name)
          {
              // Invalid XML characters are removed rather than rejected, so the stored name may
              // differ from what the device sent.
              if (XmlUtils.IsValidXmlString(name))
              {
                  this.name = name;
              }
              else
              {
                  Log.Warn($"Device name: {name} contains invalid XML character.");
                  this.name = XmlUtils.RemoveInvalidXmlCharacters(name);
              }
              return this;
          }

          /// <summary>
          /// Set device manufacturer
          /// </summary>
          /// <param name="manufacturer"> Value </param>
          public DeviceInfoBuilder Manufacturer(string manufacturer)
          {
              this.manufacturer = manufacturer;
              return this;
          }
          
          /// <summary>
          /// Set list of supported device functionalities
          /// </summary>
          /// <param name="attr"> List of functionalities </param>
          public DeviceInfoBuilder AddAttributes(IEnumerable<SydenorAttribute> attr)
          {
              if (attr == null) { return this; }

              attributes.UnionWith(attr);
              return this;
          }

          public DeviceInfoBuilder AddSourceTypes(DeviceSourceType type)
          {
              sourceTypes |= type;

              return this;
          }

          public DeviceInfoBuilder RemoveSourceTypes(DeviceSourceType type)
          {
              sourceTypes &= ~type;

              return this;
          }

          /// <summary>
          /// Method for building
          /// </summary>
          public DeviceInfo Build()
          {
              // The attribute set is copied so later builder calls do not change an info that was
              // already built.
              return new DeviceInfo(cInterface, address, name, new HashSet<SydenorAttribute>(attributes), sourceTypes, manufacturer);
          }
      }
  }
}
