/*
 * Base for timed motions that drive a linked visual or sound status set. Derived classes advance
 * the motion in Update; this class keeps the shared timing flags, the key-based link to the
 * target, and the numeric helpers. A target is found by splitting its key on spaces and choosing a
 * manager from the first word. The status sets themselves are never serialized, so the key is
 * recorded before saving and the link is rebuilt from it on load. Parameter strings are evaluated
 * through the VariableData singleton. The spline helpers first build knot tables from parameter
 * strings, then Spline turns those tables into per-axis cubic coefficients.
 */
using System;
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Sound;
using DalraDor.Status;
using DalraDor.Value;
using UnityEngine;

namespace DalraDor.Motion;

/// <summary>
/// ProtoInclude tags 100, 200 and 300 identify the derived types inside protobuf data. They must
/// stay unique and unchanged for saved motions to load back as the same class.
/// </summary>
[ProtoBuf.ProtoContract]
[ProtoBuf.ProtoInclude(100, typeof(CsMotionFix))]
[ProtoBuf.ProtoInclude(200, typeof(CsMotionOneShot))]
[ProtoBuf.ProtoInclude(300, typeof(CsMotionLoop))]
public class CsMotion : ISaveData
{
    /// <summary>
    /// The value is stored as an int by both protobuf and the SerializeBuffer path, where it is
    /// written as (int)Type. Reordering or inserting members therefore changes what saved values
    /// mean.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public enum MotionType
    {
        OneShot,
        Continue,
        Loop,
        Fix
    }

    /// <summary>
    /// Filled from GetStatusKey just before Serialize writes it, and read back by Deserialize to
    /// relink the target. It is not updated when the live link changes at other times.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    private string TargetStatusKey;

    [ProtoBuf.ProtoMember(1)]
    public MotionType Type { get; protected set; }

    /// <summary>
    /// NowTime and EndTime are saved and restored by the protobuf members, the SerializeBuffer path
    /// and the SaveBuffer path. This class only stores them; advancing them is left to Update
    /// overrides.
    /// </summary>
    [ProtoBuf.ProtoMember(3)]
    protected float NowTime;

    [ProtoBuf.ProtoMember(4)]
    protected float EndTime;

    [ProtoBuf.ProtoMember(5)]
    public bool IsStart { get; protected set; }

    [ProtoBuf.ProtoMember(6)]
    public bool IsTerminate { get; protected set; }

    /// <summary>
    /// Multiplier from degrees to radians: 90 * ToRadian is about 1.5708.
    /// </summary>
    protected const float ToRadian = Mathf.PI / 180f;

    /// <summary>
    /// Ignored by protobuf and not written by Serialize; after loading, SetStatusKey relinks it
    /// from the saved key.
    /// </summary>
    [ProtoBuf.ProtoIgnore]
    protected CommonVisualStatusSet TargetStatusSet;

    /// <summary>
    /// Same as the visual link: never serialized, and relinked only for keys whose first word is a
    /// sound prefix.
    /// </summary>
    [ProtoBuf.ProtoIgnore]
    protected SoundStatusSet TargetSoundStatusSet;

    /// <summary>
    /// Captured once per instance; every parameter evaluation below goes through it.
    /// </summary>
    [ProtoBuf.ProtoIgnore]
    private readonly VariableData variableData = SingletonClass<VariableData>.Instance;

    /// <summary>
    /// SetStatusKey splits keys on single spaces only, so tabs or other separators are not treated
    /// as word breaks.
    /// </summary>
    [ProtoBuf.ProtoIgnore]
    private readonly char[] separatorChars = new char[1] { ' ' };

    /// <summary>
    /// The protected names are for derived motions. The base class writes its own five save entries
    /// with literal strings that equal the private constants.
    /// </summary>
    protected const string strStatusKey = "key";

    private const string strNowTime = "nowTime";

    private const string strEndTime = "endTime";

    private const string strIsStart = "isStart";

    private const string strIsTerminate = "isTerminate";

    protected const string strStartVolume = "startVolume";

    protected const string strEndVolume = "endVolume";

    protected const string strVolume = "Volume";

    protected const string strPosition = "position";

    protected const string strStartPosition = "startPosition";

    protected const string strEndPosition = "endPosition";

    protected const string strDeltaPosition = "deltaPosition";

    protected const string strScale = "scale";

    protected const string strStartScale = "startScale";

    protected const string strEndScale = "endScale";

    protected const string strDeltaScale = "deltaScale";

    protected const string strRotate = "rotate";

    protected const string strStartRotate = "startRotate";

    protected const string strEndRotate = "endRotate";

    protected const string strDeltaRotate = "deltaRotate";

    protected const string strColor = "color";

    protected const string strStartColor = "startColor";

    protected const string strEndColor = "endColor";

    protected const string strAlpha = "alpha";

    protected const string strStartAlpha = "startalpha";

    protected const string strEndAlpha = "endAlpha";

    protected const string strShift = "shift";

    protected const string strIsDisplay = "isDisplay";

    protected const string strPriority = "priority";

    protected const string strParamQuake = "paramQuake";

    protected const string strParamSpilne = "paramSpline";

    protected const string strParamTimeMinMax = "paramScale";

    protected const string strEndPoint = "endPoint";

    protected const string strRadius = "radius";

    protected const string strRepeat = "repeat";

    protected const string strDelay = "delay";

    protected const string strStep = "step";

    protected const string strRotTime = "rotateTime";

    protected const string strLoopTime = "loopTime";

    protected const string strStartAngle = "startAngle";

    protected const string strEndAngle = "endAngle";

    /// <summary>
    /// Stays null until ClearSavePackKeys or GetSavePackKeys runs. Each of those calls replaces the
    /// list with a new one.
    /// </summary>
    [ProtoBuf.ProtoIgnore]
    protected List<string> SavePackKeys;

    /// <summary>
    /// These four accessors resolve to null while no set is linked, so callers that dereference
    /// them need a target linked first.
    /// </summary>
    protected CommonVisualStatus TargetStatus => TargetStatusSet?.newVisualStatus;

    protected CommonVisualStatus DefaultStatus => TargetStatusSet?.defaultVisualStatus;

    protected SoundStatus TargetSoundStatus => TargetSoundStatusSet?.newSoundStatus;

    protected SoundStatus DefaultSoundStatus => TargetSoundStatusSet?.defaultSoundStatus;

    public CsMotion()
    {
    }

    /// <summary>
    /// The base version does nothing and returns false. CsMotionFix.Dispose calls this with
    /// terminate set to true before unlinking.
    /// </summary>
    public virtual bool Update(float timeSecond, bool terminate = false)
    {
        return false;
    }

    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Without a visual or sound set no status key can be produced, so nothing is worth saving.
    /// </summary>
    public virtual bool IsSave()
    {
        if (TargetStatusSet == null && TargetSoundStatusSet == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Divides by 60, so 120 becomes 2.
    /// </summary>
    public float ConvertTime(float time)
    {
        return time / 60f;
    }

    public virtual void ChangeTargetStatus(CommonVisualStatusSet status)
    {
        TargetStatusSet = status;
    }

    public virtual void ChangeTargetSoundStatus(SoundStatusSet status)
    {
        TargetSoundStatusSet = status;
    }

    public void ClearTerminateFlag()
    {
        IsTerminate = false;
    }

    public void Terminate()
    {
        IsTerminate = true;
    }

    /// <summary>
    /// Always reports success; the value comes from VariableData with 30 as its default.
    /// </summary>
    public bool CalculateParamTime(string param, out float time)
    {
        time = variableData.GetParamTime(30f, param);
        return true;
    }

    public Color32 GetParamColor32(Color32 defaultValue, string[] param, int index = 0, int length = 4)
    {
        return variableData.GetParamColor32(defaultValue, param, index, length);
    }

    /// <summary>
    /// Packs the default with red in the low byte, passes it to VariableData as an int, and unpacks
    /// the result the same way. Only param[index] is read.
    /// </summary>
    public Color32 GetParamHexColor(Color32 defaultValue, string[] param, int index = 0)
    {
        return UIntToColor32((uint)variableData.GetParamHexColor((int)Color32ToUInt(defaultValue), param[index]));
    }

    public Vector3 GetParamVector3(Vector3 defaultValue, string[] param, int index = 0, int length = 3)
    {
        return variableData.GetParamVector3(defaultValue, param, index, length);
    }

    public Vector3 GetParamPercent3(Vector3 defaultValue, string[] param, int index = 0, int length = 3)
    {
        return variableData.GetParamPercent3(defaultValue, param, index, length);
    }

    public float CalculateParamFloatAt(float defaultValue, string param)
    {
        return variableData.GetParamFloat(defaultValue, param);
    }

    public int CalculateParamIntAt(int defaultValue, string param)
    {
        return variableData.GetParamInt(defaultValue, param);
    }

    public byte CalculateParamByteAt(byte defaultValue, string param)
    {
        return variableData.GetParamByte(defaultValue, param);
    }

    /// <summary>
    /// Evaluates param as an expression. A bool result is returned as is, and an int result maps to
    /// true when nonzero. A failed evaluation, or a result that is neither bool nor int, yields
    /// defaultValue.
    /// </summary>
    public bool CalculateParamBoolAt(bool defaultValue, string param)
    {
        string result;
        if (!variableData.CalcExpression(param, out result))
        {
            return defaultValue;
        }

        if (variableData.ResultValue.GetBool(out var value))
        {
            return value;
        }

        if (variableData.ResultValue.GetInt(out var value2))
        {
            if (value2 != 0)
            {
                return true;
            }

            return false;
        }

        return defaultValue;
    }

    public float CalculateParamPercentAt(float defaultValue, string param)
    {
        return variableData.GetParamPercent(defaultValue, param);
    }

    /// <summary>
    /// Packs the bytes as a, b, g, r from high byte to low. For example, r=0x11, g=0x22, b=0x33,
    /// a=0x44 gives 0x44332211. UIntToColor32 reverses this exactly.
    /// </summary>
    public static uint Color32ToUInt(Color32 col)
    {
        return (uint)((col.a << 24) | (col.b << 16) | (col.g << 8)) | col.r;
    }

    public static Color32 UIntToColor32(uint n)
    {
        return new Color32
        {
            r = (byte)(n & 0xFFu),
            g = (byte)((n >> 8) & 0xFFu),
            b = (byte)((n >> 16) & 0xFFu),
            a = (byte)((n >> 24) & 0xFFu)
        };
    }

    /// <summary>
    /// Triangle wave with period loop, built from four quarters of length loop/4. It rises 0 to 1,
    /// falls 1 to 0, falls 0 to -1, then rises -1 to 0, and the signs of both arguments are
    /// dropped. Example with loop 4 and now 1.5: the remainder 1.5 lies in the second quarter at
    /// offset 0.5, giving 1 - 0.5 = 0.5.
    /// </summary>
    public static float TriWave(float now, float loop)
    {
        float num = Mathf.Abs(now);
        float num2 = Mathf.Abs(loop);
        // Wraps now into a single period; a zero value skips the modulo and stays 0.
        num = ((!(num > 0f)) ? 0f : (num % num2));
        float num3 = num2 / 4f;
        float num4 = ((num > 0f) ? (num % num3) : 0f);
        if (num < num3)
        {
            num = num4 / num3;
        }
        else if (num < num3 * 2f)
        {
            num = num4 / num3;
            num = 1f - num;
        }
        else if (num < num3 * 3f)
        {
            num = num4 / num3;
            num = 0f - num;
        }
        else
        {
            num = num4 / num3;
            num = -1f + num;
        }

        return num;
    }

    /// <summary>
    /// Gives every element five three-slot arrays, one slot per axis. This must run before any x,
    /// y, b, c or d value is written.
    /// </summary>
    private static void InitSplineData(ref ParamSpline[] splineData)
    {
        for (int i = 0; i < splineData.Length; i++)
        {
            splineData[i].x = new float[3];
            splineData[i].y = new float[3];
            splineData[i].b = new float[3];
            splineData[i].c = new float[3];
            splineData[i].d = new float[3];
        }
    }

    /// <summary>
    /// Builds a knot table for a single pass. Knot 0 is the origin, and each later knot comes from
    /// one parameter string of the form "time,x,y,z" or "x,y,z". The x arrays hold the knot time on
    /// all three axes and the y arrays hold the coordinates. The result is meant to be passed to
    /// Spline.
    /// </summary>
    public ParamSpline[] GetSplineDataForOneshot(string[] param, Vector3 startPos)
    {
        int num = 0;
        float time = 0f;
        // param and its first string must be non-empty, because the first character is read. A
        // leading 't' marks a total time that follows the letter; when present, knot times are
        // spread evenly instead of read from each point.
        if (param[0][0] == 't')
        {
            string param2 = param[0].Substring(1);
            CalculateParamTime(param2, out time);
            num++;
        }

        int num2 = param.Length - num;
        // One slot for the origin plus one per point processed by the loop below.
        ParamSpline[] array = new ParamSpline[num2 - num + 1];
        InitSplineData(ref array);
        int num3 = 0;
        // The origin knot has time 0 and value 0 on every axis.
        array[num3].x[0] = (array[num3].x[1] = (array[num3].x[2] = 0f));
        array[num3].y[num3] = (array[num3].y[1] = (array[num3].y[2] = 0f));
        num3++;
        int num4 = num;
        int num5 = 1;
        float num6 = 0f;
        for (; num4 < num2; num4++)
        {
            string[] array2 = param[num4].Split(',');
            int num7 = 0;
            // Without a total, or with a total that evaluated to 0, each point's first field is
            // its own duration and knot times accumulate. Durations T1 and T2 give knot times T1
            // and T1+T2.
            if (time == 0f)
            {
                CalculateParamTime(array2[num7], out var time2);
                num6 += time2;
                array[num3].x[0] = (array[num3].x[1] = (array[num3].x[2] = num6));
                num7++;
            }
            else
            {
                // With a total T, knot k gets time T*k/(num2-1), and no time field is consumed
                // from the point's text.
                num6 = time * (float)num5 / (float)(num2 - 1);
                array[num3].x[0] = (array[num3].x[1] = (array[num3].x[2] = num6));
            }

            // A missing coordinate takes the matching startPos component, and startPos is also
            // passed as the default when a given coordinate is evaluated.
            if (array2.Length > num7)
            {
                array[num3].y[0] = CalculateParamFloatAt(startPos.x, array2[num7++]);
            }
            else
            {
                array[num3].y[0] = startPos.x;
            }

            if (array2.Length > num7)
            {
                array[num3].y[1] = CalculateParamFloatAt(startPos.y, array2[num7++]);
            }
            else
            {
                array[num3].y[1] = startPos.y;
            }

            if (array2.Length > num7)
            {
                array[num3].y[2] = CalculateParamFloatAt(startPos.z, array2[num7++]);
            }
            else
            {
                array[num3].y[2] = startPos.z;
            }

            num3++;
            num5++;
        }

        return array;
    }

    /// <summary>
    /// Builds the same knots as GetSplineDataForOneshot, then appends shifted copies so a looping
    /// spline joins smoothly across the wrap point. The extra knots let Spline see the curve
    /// continue past one period instead of ending there.
    /// </summary>
    public ParamSpline[] GetSplineDataForLoop(string[] param, Vector3 startPos)
    {
        int num = 0;
        float time = 0f;
        if (param[0][0] == 't')
        {
            string param2 = param[0].Substring(1);
            CalculateParamTime(param2, out time);
            num++;
        }

        int num2 = param.Length - num;
        ParamSpline[] array = new ParamSpline[num2 - num + num2 + 1 + 1];
        InitSplineData(ref array);
        int num3 = 0;
        array[num3].x[0] = (array[num3].x[1] = (array[num3].x[2] = 0f));
        array[num3].y[0] = (array[num3].y[1] = (array[num3].y[2] = 0f));
        num3++;
        int num4 = num;
        int num5 = 1;
        float num6 = 0f;
        for (; num4 < num2; num4++)
        {
            string[] array2 = param[num4].Split(',');
            int num7 = 0;
            if (time == 0f)
            {
                CalculateParamTime(array2[num7], out var time2);
                num6 += time2;
                array[num3].x[0] = (array[num3].x[1] = (array[num3].x[2] = num6));
                num7++;
            }
            else
            {
                num6 = time * (float)num5 / (float)(num2 - 1);
                array[num3].x[0] = (array[num3].x[1] = (array[num3].x[2] = num6));
            }

            if (array2.Length > num7)
            {
                array[num3].y[0] = CalculateParamFloatAt(startPos.x, array2[num7++]);
            }
            else
            {
                array[num3].y[0] = startPos.x;
            }

            if (array2.Length > num7)
            {
                array[num3].y[1] = CalculateParamFloatAt(startPos.y, array2[num7++]);
            }
            else
            {
                array[num3].y[1] = startPos.y;
            }

            if (array2.Length > num7)
            {
                array[num3].y[2] = CalculateParamFloatAt(startPos.z, array2[num7++]);
            }
            else
            {
                array[num3].y[2] = startPos.z;
            }

            num3++;
            num5++;
        }

        // The period is the given total when there is one; otherwise it is the accumulated time of
        // the last knot.
        if (time != 0f)
        {
            num6 = time;
        }

        // Appends copies of the knots from index 1 onward, shifted later by one period, with
        // unchanged values.
        num5 = 1;
        while (num5 < num2 + 1)
        {
            array[num3].x[0] = array[num5].x[0] + num6;
            array[num3].y[0] = array[num5].y[0];
            array[num3].x[1] = array[num5].x[1] + num6;
            array[num3].y[1] = array[num5].y[1];
            array[num3].x[2] = array[num5].x[2] + num6;
            array[num3].y[2] = array[num5].y[2];
            num3++;
            num5++;
        }

        // A final copy of knot 1, shifted by two periods, closes the extended table.
        array[num3].x[0] = array[1].x[0] + num6 * 2f;
        array[num3].y[0] = array[1].y[0];
        array[num3].x[1] = array[1].x[1] + num6 * 2f;
        array[num3].y[1] = array[1].y[1];
        array[num3].x[2] = array[1].x[2] + num6 * 2f;
        array[num3].y[2] = array[1].y[2];
        return array;
    }

    /// <summary>
    /// Replaces the b, c and d arrays of a knot table with cubic coefficients, working on each of
    /// the three axes independently. Afterwards interval l evaluates as y + b*dx + c*dx^2 + d*dx^3,
    /// where dx is measured from x[l]. The table is modified in place.
    /// </summary>
    public static void Spline(ref ParamSpline[] splineData)
    {
        // num is the last knot index. Tables with fewer than three knots are left untouched.
        int num = splineData.Length - 1;
        int num2 = num - 1;
        if (num < 2)
        {
            return;
        }

        for (int i = 0; i < 3; i++)
        {
            // First pass per axis: d holds the interval widths, b the diagonal 2*(h[j-1]+h[j]) of
            // the tridiagonal system, and c the difference of neighbouring slopes as the
            // right-hand side. Equal times give a zero width and divide by zero, so knot times
            // must strictly increase.
            splineData[0].d[i] = splineData[1].x[i] - splineData[0].x[i];
            splineData[1].c[i] = (splineData[1].y[i] - splineData[0].y[i]) / splineData[0].d[i];
            for (int j = 1; j <= num2; j++)
            {
                splineData[j].d[i] = splineData[j + 1].x[i] - splineData[j].x[i];
                splineData[j].b[i] = 2f * (splineData[j - 1].d[i] + splineData[j].d[i]);
                splineData[j + 1].c[i] = (splineData[j + 1].y[i] - splineData[j].y[i]) / splineData[j].d[i];
                splineData[j].c[i] = splineData[j + 1].c[i] - splineData[j].c[i];
            }

            splineData[0].b[i] = 0f - splineData[0].d[i];
            splineData[num].b[i] = 0f - splineData[num - 1].d[i];
            // With exactly three knots the end rows get a zero right-hand side. With four or more,
            // the end values come from third divided differences of the four nearest knots at each
            // end, which reads indices up to 3 and down to num-3.
            if (splineData.Length == 3)
            {
                splineData[0].c[i] = 0f;
                splineData[num].c[i] = 0f;
            }
            else
            {
                splineData[0].c[i] = splineData[2].c[i] / (splineData[3].x[i] - splineData[1].x[i]) - splineData[1].c[i] / (splineData[2].x[i] - splineData[0].x[i]);
                splineData[num].c[i] = splineData[num - 1].c[i] / (splineData[num].x[i] - splineData[num - 2].x[i]) - splineData[num - 2].c[i] / (splineData[num - 1].x[i] - splineData[num - 3].x[i]);
                splineData[0].c[i] = splineData[0].c[i] * Mathf.Pow(splineData[0].d[i], 2f) / (splineData[3].x[i] - splineData[0].x[i]);
                splineData[num].c[i] = (0f - splineData[num].c[i]) * Mathf.Pow(splineData[num - 1].d[i], 2f) / (splineData[num].x[i] - splineData[num - 3].x[i]);
            }

            // Forward elimination of the tridiagonal system, followed by back substitution for c.
            for (int k = 1; k <= num; k++)
            {
                float num3 = splineData[k - 1].d[i] / splineData[k - 1].b[i];
                splineData[k].b[i] -= num3 * splineData[k - 1].d[i];
                splineData[k].c[i] -= num3 * splineData[k - 1].c[i];
            }

            splineData[num].c[i] /= splineData[num].b[i];
            for (int num4 = num - 1; num4 >= 0; num4--)
            {
                splineData[num4].c[i] =
                    (splineData[num4].c[i] - splineData[num4].d[i] * splineData[num4 + 1].c[i]) / splineData[num4].b[i];
            }

            // Converts the solution into per-interval coefficients. b becomes the slope at each
            // knot, d becomes the change in c over the interval divided by its width, and c is
            // tripled. The last knot's b is the end slope, and its d copies the previous
            // interval's value.
            splineData[num].b[i] = (splineData[num].y[i] - splineData[num2].y[i]) / splineData[num2].d[i] + splineData[num2].d[i] * (splineData[num2].c[i] + 2f * splineData[num].c[i]);
            for (int l = 0; l <= num2; l++)
            {
                splineData[l].b[i] = (splineData[l + 1].y[i] - splineData[l].y[i]) / splineData[l].d[i] -
                                     splineData[l].d[i] * (splineData[l + 1].c[i] + 2f * splineData[l].c[i]);
                splineData[l].d[i] = (splineData[l + 1].c[i] - splineData[l].c[i]) / splineData[l].d[i];
                splineData[l].c[i] = 3f * splineData[l].c[i];
            }

            splineData[num].d[i] = splineData[num - 1].d[i];
        }
    }

    /// <summary>
    /// Non-negative remainder by repeated subtraction or addition, ignoring the sign of right. For
    /// example, Modulo(7, -3) steps 7, 4, 1 and returns 1, and Modulo(-1, 3) returns 2. right must
    /// be nonzero whenever left is nonzero, or the loops never end.
    /// </summary>
    public static float Modulo(float left, float right)
    {
        if (right < 0f)
        {
            right = 0f - right;
        }

        if (left > 0f)
        {
            while (left >= right)
            {
                left -= right;
            }
        }
        else if (left < 0f)
        {
            do
            {
                left += right;
            } while (left < 0f);
        }

        return left;
    }

    /// <summary>
    /// Euclid's algorithm; a zero argument returns the other one. For 12 and 18 it steps (18,12),
    /// then (12,6), and returns 6.
    /// </summary>
    public static int GetGcd(int m, int n)
    {
        if (m == 0)
        {
            return n;
        }

        if (n == 0)
        {
            return m;
        }

        while (m % n != 0)
        {
            int num = n;
            n = m % n;
            m = num;
        }

        return n;
    }

    /// <summary>
    /// Computes m*n/gcd, so 4 and 6 give 24/2 = 12. A zero argument returns the other argument
    /// rather than 0. The product is formed before dividing and must fit in an int.
    /// </summary>
    public static int GetLcm(int m, int n)
    {
        if (m == 0)
        {
            return n;
        }

        if (n == 0)
        {
            return m;
        }

        return m * n / GetGcd(m, n);
    }

    /// <summary>
    /// Fixed constants: z=0 gives 1000/1000 = 1, z=500 gives 2, and z above 1000 gives a negative
    /// quotient that is clamped to 0.
    /// </summary>
    protected float GetProjectionScale(float z)
    {
        return GetProjectionScale(4000f, 5000f - z, 1000f);
    }

    /// <summary>
    /// Returns d/(z-baseZ). When z equals baseZ the divisor is 1, so the result is d. Negative
    /// results are clamped to 0.
    /// </summary>
    protected float GetProjectionScale(float baseZ, float z, float d)
    {
        float num = 0f;
        float num2 = 1f;
        if (z != baseZ)
        {
            num2 = z - baseZ;
        }

        if ((num = d / num2) < 0f)
        {
            num = 0f;
        }

        return num;
    }

    /// <summary>
    /// The visual link is checked before the sound link; the result is null when neither yields a
    /// key.
    /// </summary>
    public string GetStatusKey()
    {
        string statusKey = GetStatusKey(TargetStatusSet);
        if (statusKey != null)
        {
            return statusKey;
        }

        return GetStatusKey(TargetSoundStatusSet);
    }

    /// <summary>
    /// Links either TargetStatusSet or TargetSoundStatusSet and leaves the other as it was. It
    /// returns false for an empty key, an unknown prefix, or a lookup that gives no set.
    /// </summary>
    public bool SetStatusKey(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        string[] array = key.Split(separatorChars);
        if (array.Length == 0)
        {
            return false;
        }

        // Only the first word chooses the manager. The full key, spaces included, is the lookup
        // key.
        switch (array[0])
        {
            case "pl":
            {
                CsPlaneBase csPlaneBase = KeyManager<PlaneManager, CsPlaneBase>.Instance[key];
                TargetStatusSet = csPlaneBase?.VisualStatusSet;
                return TargetStatusSet != null;
            }
            case "bg":
            case "cg":
            case "eg":
            case "fg":
            case "fw":
            {
                CsGraphic csGraphic = KeyManager<GraphicManager, CsGraphic>.Instance[key];
                TargetStatusSet = csGraphic?.VisualStatusSet;
                return TargetStatusSet != null;
            }
            case "bgm":
            case "pcm":
            case "se":
            {
                CsSound csSound = KeyManager<SoundManager, CsSound>.Instance[key];
                TargetSoundStatusSet = csSound?.SoundStatusSet;
                return TargetSoundStatusSet != null;
            }
            case "cam":
            {
                CsCamera csCamera = KeyManager<CameraManager, CsCamera>.Instance[key];
                TargetStatusSet = csCamera?.VisualStatusSet;
                return TargetStatusSet != null;
            }
            case "mpl":
            {
                CsEmotePlane csEmotePlane = KeyManager<EmotePlaneManager, CsEmotePlane>.Instance[key];
                TargetStatusSet = csEmotePlane?.VisualStatusSet;
                return TargetStatusSet != null;
            }
            default:
                return false;
        }
    }

    /// <summary>
    /// A key is returned only for a set owned by a CsLayerBase with a non-empty KeyName.
    /// </summary>
    private string GetStatusKey(CommonVisualStatusSet statusSet)
    {
        if (statusSet == null)
        {
            return null;
        }

        if (((CsStatusSet)statusSet).OwnerObject is CsLayerBase csLayerBase && !string.IsNullOrEmpty(csLayerBase.KeyName))
        {
            return csLayerBase.KeyName;
        }

        return null;
    }

    private string GetStatusKey(SoundStatusSet statusSet)
    {
        if (statusSet == null)
        {
            return null;
        }

        if (statusSet.OwnerObject is CsSound csSound && !string.IsNullOrEmpty(csSound.KeyName))
        {
            return csSound.KeyName;
        }

        return null;
    }

    /// <summary>
    /// Returns null when the target has no key, because the data could not be relinked on load. Any
    /// exception during writing also yields null.
    /// </summary>
    public byte[] Serialize()
    {
        TargetStatusKey = GetStatusKey();
        if (string.IsNullOrEmpty(TargetStatusKey))
        {
            return null;
        }

        try
        {
            SerializeBuffer serializeBuffer = new SerializeBuffer();
            serializeBuffer.OpenWrite();
            Serialize(serializeBuffer);
            byte[] buffer = serializeBuffer.GetBuffer();
            serializeBuffer.Close();
            return buffer;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Fills this instance in place rather than creating a new one, then relinks it through the
    /// stored key. It returns null on a read failure or an unresolvable key, in which case fields
    /// may already have been overwritten.
    /// </summary>
    public CsMotion Deserialize(byte[] buf)
    {
        try
        {
            SerializeBuffer serializeBuffer = new SerializeBuffer();
            serializeBuffer.OpenRead(buf);
            Deserialize(serializeBuffer);
            serializeBuffer.Close();
            if (!SetStatusKey(TargetStatusKey))
            {
                return null;
            }

            return this;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Reads the same layout as Deserialize but only appends text, so nothing is linked or changed.
    /// </summary>
    public bool DebugDeserialize(byte[] buf, SaveDebugText text)
    {
        try
        {
            SerializeBuffer serializeBuffer = new SerializeBuffer();
            serializeBuffer.OpenRead(buf);
            DebugDeserialize(serializeBuffer, text);
            serializeBuffer.Close();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Each derived class overrides these protobuf overloads with its own type, so the concrete
    /// class is written and read.
    /// </summary>
    protected virtual void Serialize(System.IO.Stream stream)
    {
        ProtoBuf.Serializer.Serialize(stream, this);
    }

    protected virtual CsMotion Deserialize(System.IO.Stream stream)
    {
        return ProtoBuf.Serializer.Deserialize<CsMotion>(stream);
    }

    /// <summary>
    /// The field order must match Deserialize and DebugDeserialize exactly. Derived classes call
    /// base first and append their own fields after these.
    /// </summary>
    protected virtual void Serialize(SerializeBuffer buffer)
    {
        buffer.Write(TargetStatusKey);
        buffer.Write((int)Type);
        buffer.Write(NowTime);
        buffer.Write(EndTime);
        buffer.Write(IsStart);
        buffer.Write(IsTerminate);
    }

    protected virtual void Deserialize(SerializeBuffer buffer)
    {
        TargetStatusKey = buffer.Read<string>();
        Type = (MotionType)buffer.Read<int>();
        NowTime = buffer.Read<float>();
        EndTime = buffer.Read<float>();
        IsStart = buffer.Read<bool>();
        IsTerminate = buffer.Read<bool>();
    }

    protected virtual void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
    {
        text.Add("key : " + buffer.Read<string>());
        // The type value is read and discarded only to keep the following reads aligned.
        buffer.Read<int>();
        text.Add($"{"nowTime"} : {buffer.Read<float>()}");
        text.Add($"{"endTime"} : {buffer.Read<float>()}");
        text.Add($"{"isStart"} : {buffer.Read<bool>()}");
        text.Add($"{"isTerminate"} : {buffer.Read<bool>()}");
    }

    /// <summary>
    /// Serializes obj with protobuf into memory and copies the bytes out; any failure returns null.
    /// </summary>
    protected byte[] ToByteArray<T>(T obj)
    {
        try
        {
            using System.IO.Stream stream = new System.IO.MemoryStream();
            ProtoBuf.Serializer.Serialize(stream, obj);
            byte[] array = new byte[stream.Length];
            stream.Seek(0L, System.IO.SeekOrigin.Begin);
            stream.Read(array, 0, (int)stream.Length);
            return array;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Any failure, including bad data, returns default(T) instead of throwing.
    /// </summary>
    protected T FromByteArray<T>(byte[] data)
    {
        try
        {
            using System.IO.Stream mem = new System.IO.MemoryStream(data);
            return ProtoBuf.Serializer.Deserialize<T>(mem);
        }
        catch
        {
            return default(T);
        }
    }

    /// <summary>
    /// Writes nothing when the target has no key, so a motion without a resolvable link leaves no
    /// entries.
    /// </summary>
    public virtual void OnSaveData(SaveBuffer saveBuffer)
    {
        string statusKey = GetStatusKey();
        if (statusKey == null)
        {
            return;
        }

        saveBuffer.SetString("key", statusKey);
        saveBuffer.SetFloat("nowTime", NowTime);
        saveBuffer.SetFloat("endTime", EndTime);
        saveBuffer.SetBool("isStart", IsStart);
        saveBuffer.SetBool("isTerminate", IsTerminate);
    }

    /// <summary>
    /// A key that cannot be relinked fails the load before any time or flag field is touched.
    /// </summary>
    public virtual bool OnLoadData(SaveBuffer saveBuffer)
    {
        string text = saveBuffer.GetString("key");
        if (!SetStatusKey(text))
        {
            return false;
        }

        NowTime = saveBuffer.GetFloat("nowTime");
        EndTime = saveBuffer.GetFloat("endTime");
        IsStart = saveBuffer.GetBool("isStart");
        IsTerminate = saveBuffer.GetBool("isTerminate");
        return true;
    }

    public virtual void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
    {
        text.Add("key : " + saveBuffer.GetString("key"));
        text.Add($"{"nowTime"} : {saveBuffer.GetFloat("nowTime")}");
        text.Add($"{"endTime"} : {saveBuffer.GetFloat("endTime")}");
        text.Add($"{"isStart"} : {saveBuffer.GetBool("isStart")}");
        text.Add($"{"isTerminate"} : {saveBuffer.GetBool("isTerminate")}");
    }

    public void ClearSavePackKeys()
    {
        SavePackKeys = new List<string>();
    }

    /// <summary>
    /// Lists the same five entry names that OnSaveData writes. Overrides add their own names, and
    /// each call rebuilds the list so repeated calls do not duplicate entries.
    /// </summary>
    public virtual List<string> GetSavePackKeys()
    {
        ClearSavePackKeys();
        SavePackKeys.Add("key");
        SavePackKeys.Add("nowTime");
        SavePackKeys.Add("endTime");
        SavePackKeys.Add("isStart");
        SavePackKeys.Add("isTerminate");
        return SavePackKeys;
    }

    public bool OnAfterLoad()
    {
        return true;
    }
}
