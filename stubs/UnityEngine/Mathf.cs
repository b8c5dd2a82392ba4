// Stand-in for the Unity engine: Mathf, the float math helpers.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static int Max(int a, int b)
        {
            return a > b ? a : b;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static float Log(float f)
        {
            return (float)Math.Log(f);
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Sign(float f)
        {
            return f >= 0f ? 1f : -1f;
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static bool Approximately(float a, float b)
        {
            float scale = Math.Max(Math.Abs(a), Math.Abs(b));
            // Unity's lower bound is eight times float.Epsilon, so near zero this stub calls more
            // pairs of values equal than Unity does.
            return Math.Abs(a - b) <= Math.Max(1e-6f * scale, 1e-37f);
        }

        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            // A critically damped spring with omega = 2 / smoothTime, solved exactly over one time step:
            // offset(t) = (x0 + (v0 + omega * x0) * t) * e^(-omega * t).
            float dt = Time.deltaTime;
            // Unity approximates this exponential with a polynomial and snaps to the target when a
            // step would pass it; here the exact solution is used and no overshoot check is made.
            float omega = 2f / Max(0.0001f, smoothTime);
            float x0 = current - target;
            float k = currentVelocity + omega * x0;
            float decay = (float)Math.Exp(-omega * dt);
            currentVelocity = (currentVelocity - omega * k * dt) * decay;
            return target + (x0 + k * dt) * decay;
        }
    }
}
