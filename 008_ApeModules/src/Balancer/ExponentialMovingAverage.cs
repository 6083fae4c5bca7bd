using System;

namespace Balancer {
  public class BalancerException: Exception {
    public BalancerException() {
    }
  }

  /// <summary>
  ///     EMA (Exponential Moving Average) - a weighted statistics that gives more importance
  ///     to more recent values. The current value EMA(n) is calculated as follows:
  ///     EMA(n) = EMA(n-1) + alpha * (X(n) - EMA(n-1)), where
  ///     X(n) - the average request duration measured within a predefined period of time n, and
  ///     alpha is a /smoothening factor/ that determines how strong the influence of previous
  ///     values is.
  /// </summary>
  internal class ExponentialMovingAverage {
    public static readonly float DefaultAlpha = 0.5f;
    public static readonly int DefaultValue = 1;
    private int current;
    private float alpha;

    private bool isFirst;

    public ExponentialMovingAverage() : this(DefaultAlpha) {
    }

    /// <summary>
    /// Alpha 1 tracks only the latest sample; alpha 0 freezes at the first sample.
    /// </summary>
    public ExponentialMovingAverage(float smoothing) {
      if (smoothing < 0 || 1 < smoothing) {
        throw new ArgumentException("EMACalculator: alpha must be in 0..1 range");
      }

      current = 0;
      alpha = smoothing;
      isFirst = true;
    }

    public int Value {
      // Before any sample, readers get 1 rather than 0.
      get { return isFirst ? DefaultValue : current; }
    }

    public long Update(int sample) {
      if (isFirst) {
        // The first sample seeds the average directly instead of blending with 0.
        current = sample;
        isFirst = false;
      } else {
        // With alpha 0.5, current 100 and sample 50, the new value is round(100 + 0.5 * -50) = 75.
        // Rounding to int means small differences can stop moving the value.
        current = (int)Math.Round(current + alpha * (sample - current));
      }

      return current;
    }
  }
}
