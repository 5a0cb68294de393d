/*
 * Animates one wave that drifts backward, swells, then shrinks, and destroys it after about 3.75
 * seconds.
 */
using UnityEngine;

public class Wave : MonoBehaviour
{
    private float mDelta;


    private Vector3 mScale;

    private bool mInit = false;

    void Start()
    {
    }

    void Update()
    {
        if (MapControl.instance == null)
        {
            return;
        }

        // Randomizes the scale per axis (0.5 to 1.5) and the start offset once, on the first frame
        // where MapControl exists.
        if (!mInit)
        {
            mScale = new Vector3(Random.Range(0.5f, 1.5f), Random.Range(0.5f, 1.5f), Random.Range(0.5f, 1.5f));

            transform.Translate(new Vector3(
                Random.Range(-1f, 1f),
                0,
                Random.Range(1f, 2f)), Space.Self);

            mInit = true;
        }

        float add = 0.4f * Time.deltaTime;
        // mDelta grows by 0.8 per second, so the scale follows sin from 0 up to full size at about
        // 1.57 and down to about 0.14 at 3.
        mDelta += add * 2;

        transform.Translate(-Vector3.forward * add, Space.Self);

        Vector3 s = mScale;
        transform.localScale = new Vector3(s.x * Mathf.Sin(mDelta),
                                            s.y * Mathf.Sin(mDelta),
                                            s.z * Mathf.Sin(mDelta));

        if (mDelta >= 3)
        {
            // The wave count is decreased before the object is destroyed.
            MapControl.instance.decWaveCnt();
            Destroy(this.gameObject);
        }
    }
}
