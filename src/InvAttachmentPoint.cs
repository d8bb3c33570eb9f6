/*
 * Keeps at most one instantiated copy of a prefab as a child of this transform, replacing it when
 * a different prefab is attached.
 */
using UnityEngine;

/// <summary>
/// Attachment point on the model.
/// </summary>

[AddComponentMenu("NGUI/Examples/Item Attachment Point")]
public class InvAttachmentPoint : MonoBehaviour
{
	public InvBaseItem.Slot slot;

	GameObject mPrefab;
	GameObject mChild;

    public GameObject Attach(GameObject prefab)
    {
        // Attaching the same prefab again reuses the existing child instead of creating another.
        if (mPrefab != prefab)
        {
            mPrefab = prefab;

            if (mChild != null) Destroy(mChild);

            if (mPrefab != null)
            {
                Transform t = transform;
                mChild = Instantiate(mPrefab, t.position, t.rotation) as GameObject;
                Transform ct = mChild.transform;
                // The local transform is reset after parenting so the child sits exactly on the
                // point at unit scale.
                ct.parent = t;
                ct.localPosition = Vector3.zero;
                ct.localRotation = Quaternion.identity;
                ct.localScale = Vector3.one;
            }
        }
        return mChild;
    }
}
