// Stand-in for the free-gift truck's arrival clip, which the engine would play each time the truck
// is woken: a second in, the clip's events burst the crate open and then award the coins.
using UnityEngine;

public class DeliveryTruckAnimation : MonoBehaviour
{
    DeliveryTruck truck;
    float clipTime;

    void Awake()
    {
        truck = GetComponent<DeliveryTruck>();
    }

    void OnEnable()
    {
        clipTime = 0f;
    }

    void Update()
    {
        float before = clipTime;
        clipTime += Time.deltaTime;
        if (before < 1f && clipTime >= 1f)
            truck.ExplodeCrate();
        if (before < 1.25f && clipTime >= 1.25f)
            truck.AwardCoins();
    }
}
