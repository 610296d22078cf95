using System;

namespace Beldero.Utils {
	// Magic Kernel resampling weights (quadratic B-spline, widened when shrinking): for each destination
	// column/row the source range [min..max] (clamped to the image) and its weights from index ki, summing to 1.
	public static class MagicKernel {
		public struct KernelInfo {
			public int min, max, ki;
		}

		public static KernelInfo[] kx, ky;
		public static float[] wx, wy;

		public static void CalcKernels(int srcW, int srcH, int dstW, int dstH) {
			Calc(srcW, dstW, out kx, out wx);
			Calc(srcH, dstH, out ky, out wy);
		}

		static float M(float x) {
			x = Math.Abs(x);
			if (x <= 0.5f) return 0.75f - x * x;
			if (x < 1.5f) return 0.5f * (x - 1.5f) * (x - 1.5f);
			return 0f;
		}

		static void Calc(int src, int dst, out KernelInfo[] k, out float[] w) {
			float scale = (float)src / dst;
			float width = Math.Max(1f, scale);
			float radius = 1.5f * width;
			k = new KernelInfo[dst];
			var weights = new System.Collections.Generic.List<float>();
			for (int j = 0; j < dst; j++) {
				float c = (j + 0.5f) * scale - 0.5f;
				int min = Math.Max(0, (int)Math.Ceiling(c - radius));
				int max = Math.Min(src - 1, (int)Math.Floor(c + radius));
				if (max < min) min = max = Math.Min(src - 1, Math.Max(0, (int)Math.Round(c)));
				int ki = weights.Count;
				float sum = 0f;
				for (int i = min; i <= max; i++) {
					float wi = M((i - c) / width);
					weights.Add(wi);
					sum += wi;
				}
				for (int i = ki; i < weights.Count; i++) weights[i] = sum > 0f ? weights[i] / sum : 1f / (max - min + 1);
				k[j] = new KernelInfo { min = min, max = max, ki = ki };
			}
			w = weights.ToArray();
		}
	}
}
