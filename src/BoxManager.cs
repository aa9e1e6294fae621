/*
 * Keeps a pool of inactive, kinematic box colliders as children of a singleton object that is
 * created on first use. AddBox maps a box, given by a centre and a size, through a matrix into a
 * position, scale and rotation. It then takes the first pooled child, moves it under the caller's
 * parent and activates it. ReleaseBox deactivates a box and returns it to the pool.
 */
using UnityEngine;

public class BoxManager : MonoBehaviour
{
    private static BoxManager _Instance;
    public static BoxManager Instance{
        get
        {
            if(_Instance == null)
            {
                // Unity's == null is also true for a destroyed instance, so a new manager object
                // is created in that case too.
                _Instance = new GameObject("BoxManager", typeof(BoxManager)).GetComponent<BoxManager>();
            }
            return _Instance;
        }
    }

    public int boxesCreated = 0;
    public int boxesInUse = 0;

    public Transform AddBox(Transform parent, int layer, string _tag, Matrix4x4 mtx, Vector3 center, Vector3 size, float maxXPos = 0)
    {
        Vector3 transformedOrigin = mtx.MultiplyPoint(center);
        Vector3 transformedRight = mtx.MultiplyPoint(center + Vector3.right * size.x);
        Vector3 transformedUp = mtx.MultiplyPoint(center + Vector3.up * size.y);
        Vector3 transformedForward = mtx.MultiplyPoint(center + Vector3.forward * size.z);

        // Each size is the length of one transformed box axis, e.g. a uniform 2x scale matrix with
        // size (1, 1, 3) gives (2, 2, 6).
        Vector3 transformedSize = new Vector3((transformedRight - transformedOrigin).magnitude, (transformedUp - transformedOrigin).magnitude, (transformedForward - transformedOrigin).magnitude);
        // Returns null for a box that is flat on any axis and, when maxXPos is positive, for a box
        // whose centre has |x| >= maxXPos.
        if(transformedSize.x > 0 && transformedSize.y > 0 && transformedSize.z > 0 && (maxXPos <= 0 || Utils.Abs(transformedOrigin.x) < maxXPos))
        {
            if(transform.childCount == 0)
            {
                //pool is empty, instantiate more boxes
                int numToCreate = boxesCreated == 0 ? 350 : 16;
                for(int n = numToCreate; n > 0; n--)
                {
                    BoxCollider boxCollider = new GameObject("Box", typeof(BoxCollider)).GetComponent<BoxCollider>();
                    boxCollider.gameObject.SetActive(false);
                    boxCollider.gameObject.GetOrCreateComponent<Rigidbody>().isKinematic = true;
                    boxCollider.size = Vector3.one;
                    boxCollider.center = Vector3.zero;
                    boxCollider.transform.SetParent(transform, false);
                    boxesCreated++;
                }
            }
            
            // The SetParent call below takes this child out of the pool, so the next call gets the
            // next child.
            Transform childTransform = transform.GetChild(0);
            childTransform.localPosition = transformedOrigin;
            childTransform.localScale = transformedSize;
            childTransform.localRotation = Quaternion.LookRotation(transformedForward - transformedOrigin, transformedUp - transformedOrigin);
            // worldPositionStays false keeps the position, scale and rotation set above as values
            // local to parent.
            childTransform.SetParent(parent, false);
            childTransform.gameObject.layer = layer;
            childTransform.gameObject.SetActive(true);
            childTransform.gameObject.tag = _tag;
            boxesInUse++;
            return childTransform;
        }
        return null;
    }

    public void ReleaseBox(Transform box)
    {
        if(box != null)
        {
            box.gameObject.SetActive(false);
            box.SetParent(transform, false);
            boxesInUse--;
        }
    }
}
