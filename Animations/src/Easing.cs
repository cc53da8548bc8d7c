/// <summary>
/// Easing curves over t in [0, 1]: each maps 0 to 0 and 1 to 1.
/// </summary>
public static class Easing
{
    public static float Linear(float t)
    {
        return t;
    }

    public static class Quadratic
    {
        public static float In(float t)
        {
            return t * t;
        }

        public static float Out(float t)
        {
            // Equal to 1 − (1 − t)²; for example, t = 0.5 gives 0.75.
            return t * (2f - t);
        }

        public static float InOut(float t)
        {
            // The first half, 2t², reaches 0.5 at t = 0.5, and the second half mirrors it about
            // that point.
            if (t < 0.5f)
                return 2f * t * t;
            t = 1f - t;
            return 1f - 2f * t * t;
        }
    }

    public static class Cubic
    {
        public static float In(float t)
        {
            return t * t * t;
        }

        public static float Out(float t)
        {
            t = 1f - t;
            return 1f - t * t * t;
        }

        public static float InOut(float t)
        {
            // 4t³ also meets 0.5 at t = 0.5, where the mirrored half takes over.
            if (t < 0.5f)
                return 4f * t * t * t;
            t = 1f - t;
            return 1f - 4f * t * t * t;
        }
    }
}
