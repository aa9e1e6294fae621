using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Every body of every slice of a character: the legs, then the body slice, then the head slice.
/// </summary>
public struct AllBodies : IEnumerable<CharacterRigidbody>
{
    BiPed biPed;

    public static AllBodies ForBiPed( BiPed biPed )
    {
        return new AllBodies { biPed = biPed };
    }

    public IEnumerator<CharacterRigidbody> GetEnumerator()
    {
        if( biPed == null )
        {
            yield break;
        }
        var slices = new CharacterSlice[]{ biPed, biPed.desiredBodySlice, biPed.desiredHeadSlice };
        foreach (var slice in slices) {
            if( slice == null )
            {
                continue;
            }
            foreach (var body in slice.bodies) {
                if( body != null )
                {
                    yield return body;
                }
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
