// Stand-in for Intel's tuning SDK (tuning controls); see StateFile.cs.
using System.Collections.Generic;
using System.Linq;

namespace Intel.Overclocking.SDK.Tuning
{
    public class ClientTuningControl
    {
        public uint Id { get; set; }
        public decimal ActiveValue { get; set; }
        public decimal DefaultValue { get; set; }
        public List<decimal> SupportedValues { get; set; }
        public bool RequiresReboot { get; set; }

        public decimal GetMaxPossibleValue()
        {
            return SupportedValues.Count == 0 ? ActiveValue : SupportedValues.Max();
        }
    }

    public class TuningResult
    {
        public TuningResult(bool succeeded)
        {
            Succeeded = succeeded;
        }

        public bool Succeeded { get; private set; }

        public static explicit operator bool(TuningResult result)
        {
            return result.Succeeded;
        }
    }

    public interface ITuningLibrary
    {
        List<ClientTuningControl> GetAvailableControls();
        TuningResult Tune(uint id, decimal value, bool rebootRequired);
        void ApplyChanges(bool rebootRequired);
        void Reset();
    }

    public class TuningLibrary : ITuningLibrary
    {
        public static readonly ITuningLibrary Instance = new TuningLibrary();

        private List<ClientTuningControl> controls;

        private TuningLibrary()
        {
            Reset();
        }

        public List<ClientTuningControl> GetAvailableControls()
        {
            return controls;
        }

        /// <summary>
        /// Sets the control's active value at once; an unknown id gives a failed result.
        /// </summary>
        public TuningResult Tune(uint id, decimal value, bool rebootRequired)
        {
            ClientTuningControl control = controls.Find(x => x.Id == id);
            if (control == null)
                return new TuningResult(false);
            control.ActiveValue = value;
            return new TuningResult(true);
        }

        /// <summary>
        /// Commits the active values to the state file.
        /// </summary>
        public void ApplyChanges(bool rebootRequired)
        {
            StateFile.WriteActiveValues(controls.ToDictionary(x => x.Id, x => x.ActiveValue));
        }

        /// <summary>
        /// Drops unapplied changes by reading the controls from the state file again.
        /// </summary>
        public void Reset()
        {
            controls = StateFile.Read("control").Select(f => new ClientTuningControl
            {
                Id = uint.Parse(f[0]),
                DefaultValue = StateFile.Number(f[1]),
                ActiveValue = StateFile.Number(f[2]),
                RequiresReboot = bool.Parse(f[3]),
                SupportedValues = f.Length > 4 && f[4] != "" ? f[4].Split(',').Select(StateFile.Number).ToList() : new List<decimal>()
            }).ToList();
        }
    }
}
