/*
 * Smooths a noisy scalar series, such as signal-strength readings, with a one-dimensional Kalman
 * filter. Each applyFilter call predicts from the previous estimate and then corrects toward the
 * new measurement, carrying the estimate x and its variance cov between calls.
 */
namespace App10.Common
{
    public class KalmanFilter
    {
        /// <summary>
        /// R is added to the predicted variance at every step, and Q enters the gain denominator; a
        /// larger Q lowers the gain, so the output follows measurements more slowly.
        /// </summary>
        private double R;
        private double Q;
        private double A;
        private double B;
        private double C;
        /// <summary>
        /// x and cov are unset until the first measurement, which then becomes the first estimate.
        /// </summary>
        private double x = double.NaN;
        private double cov = double.NaN;

        public KalmanFilter(double r, double q, double a, double b, double c)
        {
            R = r;
            Q = q;
            A = a;
            B = b;
            C = c;
        }

        /// <summary>
        /// Constant-state model: no control input, and the measurement equals the state.
        /// </summary>
        public KalmanFilter(double r, double q)
        {
            R = r;
            Q = q;
            A = 1;
            B = 0;
            C = 1;
        }

        public double applyFilter(double rssi)
        {
            return applyFilter(rssi, 0);
        }

        /// <summary>
        /// Example with R=1, Q=1 and default A, B, C: measuring -60 first gives x=-60, cov=1.
        /// </summary>
        public double applyFilter(double measurement, double u)
        {
            if (double.IsNaN(x))
            {
                x = (1 / C) * measurement;
                cov = (1 / C) * Q * (1 / C);
                return x;
            }

            //  perform prediction
            double predictX = predictValue(u);
            double predictCov = getUncertainty();

            //  perform correction
            double kalmanGain = predictCov * C * (1 / (C * predictCov * C + Q));
            x = predictX + kalmanGain * (measurement - C * predictX);
            cov = predictCov - kalmanGain * C * predictCov;

            return x;
        }

        private double predictValue(double control)
        {
            return A * x + B * control;
        }

        private double getUncertainty()
        {
            return A * cov * A + R;
        }

        public string toString()
        {
            return "KalmanFilter{" + "R=" + R.ToString() + ", Q=" + Q.ToString() + ", A=" + A.ToString() + ", B=" + B.ToString() + ", C=" + C.ToString() + ", x=" + x.ToString() + ", cov=" + cov.ToString() + '}';
        }
    }
}
