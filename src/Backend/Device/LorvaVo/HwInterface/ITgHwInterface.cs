/*
 * Defines the contract for a training device: readiness and version queries; start, pause, resume
 * and stop; reads of power, cadence, speed and heart rate; and setting power, simulation and
 * distance. Live values arrive both through DataChangedEvent and through the Read methods.
 */
using System;

namespace Sydenor.Backend.Device.LorvaVo.HwInterface
{
    // Interface of lorvavo device that doesn't want to be distorted by different versions of lorvavo hardware.
    public delegate void OnReadyCallback(ITgHwInterface hwInterface);
    /// <summary>
    /// Carries power, cadence and heart rate as ints and speed as a Double, all in one call.
    /// </summary>
    public delegate void DataChangedCallback(ITgHwInterface hwInterface, int power, int cadence, int heartRate, Double speed);
    public interface ITgHwInterface
    {
        event DataChangedCallback DataChangedEvent;
        event OnReadyCallback OnReadyEvent;
        
        TgState TgState { get; }
        
        bool IsRun();
        
        bool IsBike();
        
        bool IsReady();
        
        String GetSwVersion();
        
        String GetLowKitFwVersion();
        
        String GetSerialNumber();
        
        void StartTraining();
        
        void PauseTraining();
        
        void ResumeTraining();
        
        void StopTraining();
        
        int ReadPower();
        
        int ReadCadence();
        
        Double ReadSpeed();
        
        int ReadHeartRate();
        
        void SetPower(int power);
        
        /// <summary>
        /// Takes the slope together with the values named cwr and crr in a single call.
        /// </summary>
        void SetSimulation(Double slope, Double cwr, Double crr);
        
        void SetDistance(Double distanceMeters);
    }
}
