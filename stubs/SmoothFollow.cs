// Stand-in for the stock SmoothFollow camera script: it keeps its object behind and above the target, looking
// at it.
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
    public Transform target;
    float distance = 10f;
    float height = 5f;

    void LateUpdate()
    {
        if (!target)
            return;
        transform.position = target.position - target.forward * distance + Vector3.up * height;
        transform.LookAt(target.position);
    }
}
