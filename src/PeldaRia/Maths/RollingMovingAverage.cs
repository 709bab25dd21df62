namespace PeldaRia.Maths
{
    /// <summary>
    /// The mean of the last few values pushed (at most the window size); 0 before any.
    /// </summary>
    public class RollingMovingAverage
    {
        private readonly double[] window;
        private int next;
        private int count;
        private double sum;

        public RollingMovingAverage(int size)
        {
            window = new double[size];
        }

        public double Value => count == 0 ? 0 : sum / count;

        public void Push(double value)
        {
            if (count == window.Length)
            {
                sum -= window[next];
            }
            else
            {
                count++;
            }

            window[next] = value;
            sum += value;
            next = (next + 1) % window.Length;
        }
    }
}
