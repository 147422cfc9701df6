/*
 * Base for placed editor objects. It keeps the QuarterObject position applied whenever row, column
 * or height change, and exposes that position for saving.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(QuarterObject))]
public class EditorFieldPos : MonoBehaviour
{
    private ChangeDetector<int> posDetect = new ChangeDetector<int>(-1);


    public Vector3 GetPosQ()
    {
        return GetComponent<QuarterObject>().posQ;
    }

    void Update()
    {
        QuarterObject qobj = GetComponent<QuarterObject>();
        // Packs height, row and column into one number (H=1, R=2, C=3 gives 10203) and reapplies
        // the position when posDetect reports a change.
        if (posDetect.Update(qobj.H * 10000 + qobj.R * 100 + qobj.C)) {
            qobj.SetPosQ(qobj.R, qobj.C, qobj.H);
        }
    }
}
