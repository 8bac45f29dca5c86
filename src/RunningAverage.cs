/*
 * Keeps the average, min and max of the last maxNumValues inputs, held in a circular buffer. Each
 * input is clamped to [rangeMin, rangeMax] first. The running sum is updated incrementally on
 * every add. Min and max are rescanned only when the value pushed out of a full buffer could have
 * been the current extreme. When the buffer is empty, all three statistics are 0.
 */
namespace LansaLix {
    public sealed class RunningAverage {
        public bool IsEmpty    { get { return values.Size == 0; } }
        public int  NumValues  { get { return values.Size; } }
        public float Average    { get { return values.Size == 0 ? 0.0f : sum / values.Size; } }
        public float Min        { get { return min; } }
        public float Max        { get { return max; } }

        public RunningAverage(int maxNumValues, float setRangeMin, float setRangeMax) {
            rangeMin = setRangeMin;
            rangeMax = setRangeMax;
            values = new CircularBuffer.CircularBuffer<float>(maxNumValues);
            Clear();
        }

        public void Clear() {
            sum = 0.0f;
            min = 0.0f;
            max = 0.0f;
            values.Clear();
        }

        public void AddValue(float value) {
            value = CoreUtilShared.Clamp(value, rangeMin, rangeMax);
            sum += value;
            // IsEmpty is tested before PushBack, so the first value sets both min and max, even
            // after Clear.
            if (IsEmpty || value < min) {
                min = value;
            }

            if (IsEmpty || value > max) {
                max = value;
            }

            bool refreshMinMax = false;
            // Front is the value a full buffer drops on PushBack, so its value leaves the sum. For
            // example, with buffer [1,5,3], min 1 and max 5, adding 4 drops 1. Since 1 <= min and
            // 1 < 4, a rescan gives min 3 and max 5.
            if (values.IsFull) {
                float popValue = values.Front();
                sum -= popValue;
                // No need to RefreshMinMax when popValue > min AND popValue < max
                if (popValue <= min && popValue < value || popValue >= max && popValue > value) {
                    refreshMinMax = true;
                }
            }

            values.PushBack(value);
            // The rescan runs after PushBack, so it sees the buffer without the dropped value and
            // with the new one.
            if (refreshMinMax) {
                RefreshMinMax();
            }
        }

        private void RefreshMinMax() {
            if (IsEmpty) {
                min = 0.0f;
                max = 0.0f;
                return;
            }

            min = max = values[0];
            for (int a = 1; a < values.Size; ++a) {
                float cur = values[a];
                if (cur < min) {
                    min = cur;
                }

                if (cur > max) {
                    max = cur;
                }
            }
        }

        private readonly float rangeMin;
        private readonly float rangeMax;
        private float sum;
        private float min;
        private float max;
        private CircularBuffer.CircularBuffer<float> values;
    }
}
