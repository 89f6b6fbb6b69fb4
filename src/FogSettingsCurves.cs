/*
 * Turns three fog presets into curves over a 0 to 1 time-of-day value, with night at 0, sunset at
 * 0.66 and day at 1. Each fog value gets its own curve. The fog color is split into red, green and
 * blue curves because a curve holds a single float, and alpha gets no curve. All curves are built
 * once in the constructor and are read-only after that.
 */
using UnityEngine;

public class FogSettingsCurves
{
    public readonly AnimationCurve startDistanceCurve;
    public readonly AnimationCurve globalDensityCurve;
    public readonly AnimationCurve heightScaleCurve;
    public readonly AnimationCurve heightCurve;
    public readonly AnimationCurve fogColorCurveRed;
    public readonly AnimationCurve fogColorCurveGreen;
    public readonly AnimationCurve fogColorCurveBlue;

    /// <summary>
    /// Values are copied into the keyframes here, so later edits to the three FogSettings objects
    /// do not change the curves. Keyframes made from only a time and a value have zero tangents, so
    /// each curve flattens at its keys and eases between them instead of blending linearly. For
    /// example, evaluating at 0.165, a quarter of the way from night to sunset, gives about 16% of
    /// the change rather than 25%.
    /// </summary>
    public FogSettingsCurves(FogSettings _dayFogSettings, FogSettings _sunsetFogSettings, FogSettings _nightFogSettings)
    {
        startDistanceCurve = new AnimationCurve(new Keyframe(0f, _nightFogSettings.StartDistance),
                                                 new Keyframe(0.66f, _sunsetFogSettings.StartDistance),
                                                 new Keyframe(1f, _dayFogSettings.StartDistance)
                                                 );

        globalDensityCurve = new AnimationCurve(new Keyframe(0f, _nightFogSettings.GlobalDensity),
                                                new Keyframe(0.66f, _sunsetFogSettings.GlobalDensity),
                                                new Keyframe(1f, _dayFogSettings.GlobalDensity)
                                                );

        heightScaleCurve = new AnimationCurve(new Keyframe(0f, _nightFogSettings.HeightScale),
                                                new Keyframe(0.66f, _sunsetFogSettings.HeightScale),
                                                new Keyframe(1f, _dayFogSettings.HeightScale)
                                                );

        heightCurve = new AnimationCurve(new Keyframe(0f, _nightFogSettings.Height),
                                            new Keyframe(0.66f, _sunsetFogSettings.Height),
                                            new Keyframe(1f, _dayFogSettings.Height)
                                            );

        fogColorCurveRed = new AnimationCurve(new Keyframe(0f, _nightFogSettings.FogColor.r),
                                                new Keyframe(0.66f, _sunsetFogSettings.FogColor.r),
                                                new Keyframe(1f, _dayFogSettings.FogColor.r)
                                                );

        fogColorCurveGreen = new AnimationCurve(new Keyframe(0f, _nightFogSettings.FogColor.g),
                                                new Keyframe(0.66f, _sunsetFogSettings.FogColor.g),
                                                new Keyframe(1f, _dayFogSettings.FogColor.g)
                                                );

        fogColorCurveBlue = new AnimationCurve(new Keyframe(0f, _nightFogSettings.FogColor.b),
                                                new Keyframe(0.66f, _sunsetFogSettings.FogColor.b),
                                                new Keyframe(1f, _dayFogSettings.FogColor.b)
                                                );
    }
}
