/*
 * Turns raw running cadence into steps per minute. Raw values are doubled until the doubled value
 * reaches 250 or more on 10 calls in a row. From then on the raw value is returned.
 */
namespace Sydenor.Backend.Device
{
    public class RunningCadenceHelper
    {
        private bool isSpm;
        readonly int CadenceThreshold = 250;
        readonly int exceededCounterThreshold = 10;
        int exceededCounter;

        public double GetCadence(double rawCadence)
        {
            // For example, a raw value of 130 gives 260 on the first nine calls. The tenth call
            // switches modes and returns 130, and any later value is returned as is. One doubled
            // value below 250 resets the run.
            if (!isSpm) {
                double multipliedBy2 = 2 * rawCadence;
                if (multipliedBy2 >= CadenceThreshold) {
                    exceededCounter++;
                } else {
                    exceededCounter = 0;
                }

                if (exceededCounter >= exceededCounterThreshold) {
                    isSpm = true;
                    return rawCadence;
                } else {
                    return multipliedBy2;
                }

            }
            return rawCadence;
        }
    }
}
