/*
 * Working replacement for the iTween tweening library: only the three tweens that the game calls.
 * Each adds an iTween to its target that eases a value over a time of game time, then destroys itself.
 */

using UnityEngine;

public class iTween : MonoBehaviour
{
    private enum Kind
    {
        Move,
        Scale,
        Punch
    }

    private Kind kind;
    private Vector3 from;
    private Vector3 to;
    private float startTime;
    private float time;

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        Add(target, Kind.Move, target.transform.position, position, time);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        Add(target, Kind.Scale, target.transform.localScale, scale, time);
    }

    /// <summary>
    /// Punches the scale out by up to amount, and back to where it began.
    /// </summary>
    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        Add(target, Kind.Punch, target.transform.localScale, amount, time);
    }

    private static void Add(GameObject target, Kind kind, Vector3 from, Vector3 to, float time)
    {
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.from = from;
        tween.to = to;
        tween.startTime = Time.time;
        tween.time = time;
    }

    void Update()
    {
        var t = System.Math.Min((Time.time - this.startTime) / this.time, 1);
        switch (this.kind)
        {
            case Kind.Move:
                this.transform.position = Vector3.Lerp(this.from, this.to, t);
                break;
            case Kind.Scale:
                this.transform.localScale = Vector3.Lerp(this.from, this.to, t);
                break;
            case Kind.Punch:
                this.transform.localScale = this.from + this.to * (float)System.Math.Sin(System.Math.PI * t);
                break;
        }
        if (t >= 1)
        {
            if (this.kind == Kind.Punch)
            {
                this.transform.localScale = this.from;
            }
            Destroy(this);
        }
    }
}
