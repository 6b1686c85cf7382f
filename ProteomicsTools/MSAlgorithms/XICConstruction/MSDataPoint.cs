using System;

namespace ProteomicsTools.MSAlgorithms.XICConstruction {
    public class MSDataPoint : IComparable<MSDataPoint> {
        //init everything as the observed experimental float valiues
        public float rt;    // retention time of the container ion (random if not PDH)
        public float massMeassured;
        public float intensity;

        //These are the fields that should be changed whenever we recalibrate the mass axis. This recalibration process will be, applied as such for now:
        //For data where we are using an RT adjusted calibration, that calibration will simply update the massMessurred listed here.
        //In a following step, this will be saveable as a change to the creation and population of the mass_calibration_offset feature
        //For data where we use an RT adjusted calibration, we will save off the predicted mass rather than considered peak, and this will be added to q3_predicted


        private float deltaShift; // peak offset from actual shift
        public float q3_predicted; // should be only added to during mass recalibration
        public int index;
        public bool match;

        /// <summary>
        /// New points start as matched and with zero delta shift.
        /// </summary>
        public MSDataPoint(float rt, float mass, float intensity) {
            this.rt = rt;
            this.massMeassured = mass;
            this.intensity = intensity;
            match = true;
        }

        public MSDataPoint(float rt, float mass, float intensity, float q3_predicted) : this(rt, mass, intensity) {
            this.q3_predicted = q3_predicted;
            // Delta shift is the absolute gap between measured and predicted mass, e.g. 500.01
            // against 500.00 gives 0.01; points sort by it ascending.
            this.deltaShift = Math.Abs(mass - q3_predicted);
        }

        public int CompareTo(MSDataPoint b) {
            return deltaShift.CompareTo(b.deltaShift);
        }
    }
}
