 /*
  * Collects Bluetooth Low Energy service and characteristic identifiers, plus two 16-bit vendor
  * numbers, for code that finds or addresses BLE services and characteristics. Each Guid is parsed
  * from its text form once, when the nested class holding it is first accessed. Standard entries
  * sit on the Bluetooth base UUID, 0000xxxx-0000-1000-8000-00805F9B34FB, with the 16-bit assigned
  * number in the first group. The others are full 128-bit vendor identifiers with no short form.
  */
 using System;
 
 namespace Sydenor.Backend.Device.Ble
 {
     public static class BleApi
     {
         /// <summary>
         /// C# does not allow a Guid to be const, so these are static fields set by the type
         /// initializer. A malformed string in any of them makes Guid.Parse throw, and then the
         /// first access to any Services member fails with a TypeInitializationException.
         /// </summary>
         public static class Services
         {
             /// <summary>
             /// Standard service with 0x180F on the base UUID. Guid.Parse ignores hex letter case
             /// and Guid equality compares values, so a match does not depend on the case in which
             /// a platform reports the identifier.
             /// </summary>
             public static Guid Battery = Guid.Parse("0000180F-0000-1000-8000-00805F9B34FB");
 
             public static Guid Csc = Guid.Parse("00001816-0000-1000-8000-00805F9B34FB");
 
             public static Guid CyclingPower = Guid.Parse("00001818-0000-1000-8000-00805F9B34FB");
 
             public static Guid DeviceInfo = Guid.Parse("0000180A-0000-1000-8000-00805F9B34FB");
 
             public static Guid FitnessMachine = Guid.Parse("00001826-0000-1000-8000-00805F9B34FB");
 
             public static Guid HeartRate = Guid.Parse("0000180D-0000-1000-8000-00805F9B34FB");
 
             public static Guid Rsc = Guid.Parse("00001814-0000-1000-8000-00805F9B34FB");
 
             /// <summary>
             /// From here on the services are vendor identifiers that do not follow the base UUID
             /// pattern, so they can only be matched by their full 128-bit value.
             /// </summary>
             public static Guid TacxFec = Guid.Parse("6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E");
 
 
             
             public static Guid CycleOps = Guid.Parse("C0F4013A-A837-4165-BAB9-654EF70747C6");
 
             /// <summary>
             /// GymConnect, GemFwUpdate, Wahoo3, Wahoo6 and WahooB share every group but the first,
             /// and differ only in its last two hex digits (A026EE07, EE01, EE03, EE06, EE0B).
             /// Characteristics has a related A026E0xx family.
             /// </summary>
             public static Guid GymConnect = Guid.Parse("A026EE07-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid EliteTrainers = Guid.Parse("347B0001-7635-408B-8918-8FF3949CE592");
 
             public static Guid StagesConfiguration = Guid.Parse("0C46BEAF-9C22-48FF-AE0E-C6EAE1A2F4E5");
 
             public static Guid LorvaVoSt = Guid.Parse("A913BFC0-929E-11E5-B928-0002A5D5C51B");
 
             public static Guid WattbikeAtom = Guid.Parse("B4CC1223-BC02-4CAE-ADB9-1217AD2860D1");
 
             public static Guid WattbikeAtomX = Guid.Parse("BABF1723-CEDB-444C-88C3-C672C7A59806");
 
             public static Guid GemFwUpdate = Guid.Parse("A026EE01-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             /// <summary>
             /// Cable1 and Cable1530 share their last group. Cable1530 starts with 00001530, but
             /// its other groups are not the base UUID's, so it is not a 16-bit assigned service.
             /// </summary>
             public static Guid Cable1 = Guid.Parse("4B480001-6E6F-7274-6870-6F6C65656E67");
 
             public static Guid Cable1530 = Guid.Parse("00001530-1212-EFDE-1523-6F6C65656E67");
 
             public static Guid Wahoo3 = Guid.Parse("A026EE03-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid Wahoo6 = Guid.Parse("A026EE06-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid WahooB = Guid.Parse("A026EE0B-0A7D-4AB3-97FA-F1500F9FEB8B");
         }
 
         /// <summary>
         /// Follows the same pattern as Services: standard entries first on the base UUID, then
         /// vendor entries under their own comments. Services and characteristics are both plain
         /// Guid, so the compiler will not catch a service identifier passed where a characteristic
         /// is expected.
         /// </summary>
         public static class Characteristics
         {
             // Standard Characteristics
             public static Guid HrMeasurement = Guid.Parse("00002A37-0000-1000-8000-00805F9B34FB");
             public static Guid BodySensorLocation = Guid.Parse("00002A38-0000-1000-8000-00805F9B34FB");
             public static Guid CscMeasurement = Guid.Parse("00002A5B-0000-1000-8000-00805F9B34FB");
             public static Guid CscFeature = Guid.Parse("00002A5C-0000-1000-8000-00805F9B34FB");
             public static Guid SensorLocation = Guid.Parse("00002A5D-0000-1000-8000-00805F9B34FB");
             public static Guid ScControlPoint = Guid.Parse("00002A55-0000-1000-8000-00805F9B34FB");
             public static Guid CyclingPowerMeasurement = Guid.Parse("00002A63-0000-1000-8000-00805F9B34FB");
             public static Guid CyclingPowerVector = Guid.Parse("00002A64-0000-1000-8000-00805F9B34FB");
             public static Guid CyclingPowerFeature = Guid.Parse("00002A65-0000-1000-8000-00805F9B34FB");
             public static Guid CyclingPowerControlPoint = Guid.Parse("00002A66-0000-1000-8000-00805F9B34FB");
             public static Guid FitnessMachineFeature = Guid.Parse("00002ACC-0000-1000-8000-00805F9B34FB");
             public static Guid FitnessMachineControlPoint = Guid.Parse("00002AD9-0000-1000-8000-00805F9B34FB");
             public static Guid IndoorBikeData = Guid.Parse("00002AD2-0000-1000-8000-00805F9B34FB");
             public static Guid FitnessMachineStatus = Guid.Parse("00002ADA-0000-1000-8000-00805F9B34FB");
             public static Guid FirmwareRevision = Guid.Parse("00002A26-0000-1000-8000-00805F9B34FB");
             public static Guid HardwareRevision = Guid.Parse("00002A27-0000-1000-8000-00805F9B34FB");
             public static Guid SoftwareRevision = Guid.Parse("00002A28-0000-1000-8000-00805F9B34FB");
             public static Guid ManufactureNameString = Guid.Parse("00002A29-0000-1000-8000-00805F9B34FB");
             public static Guid ModelNumber = Guid.Parse("00002A24-0000-1000-8000-00805F9B34FB");
             public static Guid SerialNumber = Guid.Parse("00002A25-0000-1000-8000-00805F9B34FB");
             public static Guid PnPId = Guid.Parse("00002A50-0000-1000-8000-00805F9B34FB");
             public static Guid BatteryLevel = Guid.Parse("00002A19-0000-1000-8000-00805F9B34FB");
             public static Guid RscMeasurement = Guid.Parse("00002A53-0000-1000-8000-00805F9B34FB");
             public static Guid RscFeature = Guid.Parse("00002A54-0000-1000-8000-00805F9B34FB");
             public static Guid TreadmillData = Guid.Parse("00002ACD-0000-1000-8000-00805F9B34FB");
             public static Guid StepClimberData = Guid.Parse("00002ACF-0000-1000-8000-00805F9B34FB");
             public static Guid StairClimberData = Guid.Parse("00002AD0-0000-1000-8000-00805F9B34FB");
             public static Guid RowerData = Guid.Parse("00002AD1-0000-1000-8000-00805F9B34FB");
 
             // CycleOps
             public static Guid CycleOpsControlPoint = Guid.Parse("CA31A533-A858-4DC7-A650-FDEB6DAD4C14");
 
             public static Guid CycleOpsFtmsSystemWeight = Guid.Parse("0D18A170-5498-11E9-8647-D663BD873D93");
 
             // Elite
             public static Guid EliteBreak = Guid.Parse("347B0010-7635-408B-8918-8FF3949CE592");
             
             public static Guid EliteOutOfRange = Guid.Parse("347B0011-7635-408B-8918-8FF3949CE592");
 
             public static Guid EliteSystemWeight = Guid.Parse("347B0018-7635-408B-8918-8FF3949CE592");
 
             public static Guid EliteTrainerCapabilities = Guid.Parse("347B0019-7635-408B-8918-8FF3949CE592");
 
             // Stages
             public static Guid StagesRead = Guid.Parse("0C46BEB0-9C22-48FF-AE0E-C6EAE1A2F4E5");
 
             public static Guid StagesWrite = Guid.Parse("0C46BEB1-9C22-48FF-AE0E-C6EAE1A2F4E5");
 
             // Tacx Fec
             public static Guid TacxFecRead = Guid.Parse("6E40FEC2-B5A3-F393-E0A9-E50E24DCCA9E");
 
             public static Guid TacxFecWrite = Guid.Parse("6E40FEC3-B5A3-F393-E0A9-E50E24DCCA9E");
 
             // Lorvavo
             public static Guid LorvaVoStSimulation = Guid.Parse("58094966-498C-470D-8051-37E617A13895");
 
             // Wahoo
             public static Guid WahooControlPoint = Guid.Parse("A026E005-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             // Wattbike
             public static Guid WattbikeAtomRead = Guid.Parse("B4CC1224-BC02-4CAE-ADB9-1217AD2860D1");
 
             public static Guid WattbikeAtomWrite = Guid.Parse("B4CC1225-BC02-4CAE-ADB9-1217AD2860D1");
 
             public static Guid WattbikeAtomXRead = Guid.Parse("BABF1724-CEDB-444C-88C3-C672C7A59806");
 
             public static Guid WattbikeAtomXWrite = Guid.Parse("BABF1725-CEDB-444C-88C3-C672C7A59806");
 
             // Fitness Machine Service
             public static Guid FitnessMachineTrainingStatus = Guid.Parse("00002AD3-0000-1000-8000-00805F9B34FB");
 
             public static Guid FitnessMachineSupportedResistanceLevelRange = Guid.Parse("00002AD6-0000-1000-8000-00805F9B34FB");
 
             public static Guid FitnessMachineSupportedPowerRange = Guid.Parse("00002AD8-0000-1000-8000-00805F9B34FB");
 
             // Firmware update
             public static Guid GemFwUpdate = Guid.Parse("A026E002-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid GemFwUpdate4 = Guid.Parse("A026E004-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid WahooA = Guid.Parse("A026E00A-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid Wahoo23 = Guid.Parse("A026E023-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid Wahoo37 = Guid.Parse("A026E037-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid WahooFitnessType = Guid.Parse("A026E01F-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid WahooFitnessState = Guid.Parse("A026E01E-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid WahooFitnessStateName = Guid.Parse("A026E020-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid WahooFitnessMeasurement = Guid.Parse("A026E01D-0A7D-4AB3-97FA-F1500F9FEB8B");
 
             public static Guid WahooFitnessWorkoutProgramName = Guid.Parse("A026E01B-0A7D-4AB3-97FA-F1500F9FEB8B");
             
             public static Guid WahooFitnessSensorMeasurementInput = Guid.Parse("A026E016-0A7D-4AB3-97FA-F1500F9FEB8B");
         }
 
         /// <summary>
         /// Two UInt16 constants, matching the width of a 16-bit vendor ID such as the one carried
         /// in the standard PnP ID characteristic (Characteristics.PnPId). Being const, their
         /// values are compiled into each caller.
         /// </summary>
         public static class PnpVendorId
         {
             public const UInt16 SarisUsb = 0x22BB;
             public const UInt16 SarisSig = 0x00B1;
         }
     }
 }
