/*
 * Takes TuningLibrary.Instance once in the constructor and forwards Reset and GetAvailableControls
 * to it unchanged, so callers get back exactly the control list the library returns.
 */
using Intel.Overclocking.SDK.Tuning;
using System.Collections.Generic;

namespace CPUOC_Background.Model
{
    /// <summary>
    /// Wraps the shared tuning library instance.
    /// </summary>
    public class TuningInfo
    {
        private readonly ITuningLibrary tuning;

        public TuningInfo()
        {
            tuning = TuningLibrary.Instance;
        }

        public void Reset()
        {
            tuning.Reset();
        }

        public List<ClientTuningControl> GetAvailableControls()
        {
            return tuning.GetAvailableControls();
        }
    }
}
