/*
 * Gathers stateless helpers for a Unity game: bool counting, struct-to-byte marshalling,
 * triangular-number math, an sdbm hash, pooled object destruction, float and vector arithmetic,
 * array and list helpers, random numbers, transform and matrix helpers, component lookups, and
 * reflection-driven animation event dispatch. Most methods are extension methods that compute
 * their result from their arguments alone. The shared mutable state is a nesting counter used by
 * DestroyObject and two static lists reused as component buffers by HasComponent and
 * TriggerAnimationEvents, so those buffers hold whatever the last call put in them. Several
 * helpers build on one another, such as Repeat on RoundedFloor and GetWrappedElementOrDefault on
 * Mod.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

// A collection of useful extensions and static methods
public static class Utils
{
	/// <summary>
	/// Maps true to 1 and false to 0 so that bools can be summed; every CountTruths overload builds
	/// on it.
	/// </summary>
	public static int ToInt( this bool val)
	{
		return val ? 1 : 0;
	}

	/// <summary>
	/// Euler's number narrowed to float precision, for use with Mathf functions that take floats.
	/// </summary>
	public const float e = (float)Math.E;

	/// <summary>
	/// The compiler picks these fixed-arity overloads, from one to eight arguments, ahead of the
	/// params form, so such calls sum directly without allocating a bool array.
	/// </summary>
	public static int CountTruths(bool val1)
	{
		return val1.ToInt();
	}
	
	public static int CountTruths(bool val1, bool val2)
	{
		return val1.ToInt() + val2.ToInt();
	}
	
	public static int CountTruths(bool val1, bool val2, bool val3)
	{
		return val1.ToInt() + val2.ToInt() + val3.ToInt();
	}
	
	public static int CountTruths(bool val1, bool val2, bool val3, bool val4)
	{
		return val1.ToInt() + val2.ToInt() + val3.ToInt() + val4.ToInt();
	}
	
	public static int CountTruths(bool val1, bool val2, bool val3, bool val4, bool val5)
	{
		return val1.ToInt() + val2.ToInt() + val3.ToInt() + val4.ToInt() + val5.ToInt();
	}
	
	public static int CountTruths(bool val1, bool val2, bool val3, bool val4, bool val5, bool val6)
	{
		return val1.ToInt() + val2.ToInt() + val3.ToInt() + val4.ToInt() + val5.ToInt() + val6.ToInt();
	}
	
	public static int CountTruths(bool val1, bool val2, bool val3, bool val4, bool val5, bool val6, bool val7)
	{
		return val1.ToInt() + val2.ToInt() + val3.ToInt() + val4.ToInt() + val5.ToInt() + val6.ToInt() + val7.ToInt();
	}
	
	public static int CountTruths(bool val1, bool val2, bool val3, bool val4, bool val5, bool val6, bool val7, bool val8)
	{
		return val1.ToInt() + val2.ToInt() + val3.ToInt() + val4.ToInt() + val5.ToInt() + val6.ToInt() + val7.ToInt() + val8.ToInt();
	}

	/// <summary>
	/// Used for nine or more arguments or for an existing array; an empty array gives 0.
	/// </summary>
	public static int CountTruths(params bool[] vals)
	{
		int count = 0;
		foreach (bool b in vals)
			count += b.ToInt();
		
		return count;
	}



	/// <summary>
	/// Reads the start of a byte buffer as a struct, using the struct's marshalled size rather than
	/// its managed size. A buffer shorter than that size yields default(T) with no error, and extra
	/// trailing bytes are ignored.
	/// </summary>
	public static T FromByteArray<T>(byte[] bytes) where T : struct
	{
		T retVal = default(T);

		int size = Marshal.SizeOf (typeof(T));
		if (bytes.Length >= size)
		{
			// Pinning stops the garbage collector from moving the array while PtrToStructure reads
			// from its raw address; the handle is released right after the copy.
			GCHandle data = GCHandle.Alloc (bytes, GCHandleType.Pinned);
			retVal = (T)Marshal.PtrToStructure (data.AddrOfPinnedObject(), typeof(T));
			data.Free ();
		}

		return retVal;
	}

	/// <summary>
	/// Allocates a buffer of exactly the marshalled size and fills it through the overload below,
	/// so both overloads produce the same bytes.
	/// </summary>
	public static byte[] ToByteArray<T>(T theStruct) where T : struct
	{
		byte[] retVal = new byte[Marshal.SizeOf (typeof(T))];
		ToByteArray<T>(theStruct, retVal);
		return retVal;
	}
	/// <summary>
	/// outBytes must be at least Marshal.SizeOf(T) long, since StructureToPtr writes that many
	/// bytes at the pinned address with no length check here; false tells it not to free any
	/// earlier contents first.
	/// </summary>
	public static void ToByteArray<T>(T theStruct, byte[] outBytes) where T : struct
	{
		GCHandle outBuffer = GCHandle.Alloc (outBytes, GCHandleType.Pinned);
		Marshal.StructureToPtr (theStruct, outBuffer.AddrOfPinnedObject (), false);
		outBuffer.Free ();
	}
	

	/// <summary>
	/// Triangular number n(n+1)/2, e.g. 4 gives 10. The product is formed before halving, so it
	/// exceeds int range and wraps once number reaches 46341.
	/// </summary>
	public static int GetSumOfAllNumbersUpToNumber(int number)
	{
		return number * (number + 1) / 2;
	}
	
	
	/// <summary>
	/// Inverse of the triangular sum: returns the largest n whose sum 0+1+...+n does not exceed
	/// forSum, or 0 for zero or negative input. For forSum 7 the estimate is floor(0.5*sqrt(56)) =
	/// 3, and since 6 &lt;= 7 &lt; 10 the loop stops at once and returns 3.
	/// </summary>
	public static int GetNumberThatIsForSumOfAllNumbersUpToNumber(int forSum)
	{
		if (forSum <= 0) return 0;

		// Closed-form estimate near sqrt(2*forSum); float rounding can leave it a step or two off,
		// which the loop below corrects.
		int n = FloorToInt((0.5f)*Mathf.Sqrt(8 * forSum + 1 - 1));

		int count = 0;
		// Walks n up or down until sum(n) <= forSum < sum(n+1), giving up after ten steps and
		// returning whatever n it reached; n never drops below 0.
		while (count++ < 10)
		{
			int sumt = GetSumOfAllNumbersUpToNumber(n);
			if (forSum >= sumt && forSum < GetSumOfAllNumbersUpToNumber(n+1)) break;

			if (forSum > sumt)
			{
				n++;
			}
			else if (n > 0)
			{	
				n--;
			}
		}


		return n;
	}


	// SDBM algorithm:  hashO = *str + (hashO << 6) + (hashO << 16) - hashO;

	/// From wikipedia
	/// This algorithm was created for sdbm (a public-domain reimplementation of ndbm) database library.
	/// It was found to do well in scrambling bits, causing better distribution of the keys and fewer splits. 
	/// It also happens to be a good general hashing function with good distribution.
	/// The actual function is hash(i) = hash(i - 1) * 65599 + str[i].
	/// What is included below is the faster version used in gawk. 
	/// [there is even a faster, duff-device version] 
	/// The magic constant 65599 was picked out of thin air while experimenting with different constants, and turns out to be a prime. 
	/// This is one of the algorithms used in berkeley db (see sleepycat) and elsewhere.
	public static uint sdbm(uint hash, byte newByte)
	{
		// One sdbm step: hash<<6 plus hash<<16 minus hash equals hash*65599 (64+65536-1), so this
		// is hash*65599 + newByte with uint wraparound. Callers pass the returned value back in as
		// the next hash.
		return (uint)newByte + (hash<<6) + (hash<<16) - hash;
	}
	public static uint sdbm(uint hash, uint newData)
	{
		// Feeds the four bytes least significant first, so the result equals hashing the value's
		// little-endian byte sequence one byte at a time.
		hash = sdbm(hash, (byte)(newData & 0xFF));
		hash = sdbm(hash, (byte)((newData >> 8) & 0xFF));
		hash = sdbm(hash, (byte)((newData >> 16) & 0xFF));
		hash = sdbm(hash, (byte)((newData >> 24) & 0xFF));
		return hash;
	}




	// Destroy a UnityEngine object
	static int deletionStackDepth = 0;
	/// <summary>
	/// Null-safe entry point that forwards the transform's GameObject with the same parent-change
	/// flag.
	/// </summary>
	public static void DestroyObject(this Transform transform, bool isSafeToChangeParents = true)
	{
		if (transform != null)
		{
			DestroyObject(transform.gameObject, isSafeToChangeParents);
		}
	}
	public static void DestroyObject(this UnityEngine.GameObject gameObject, bool isSafeToChangeParents = true)
	{
		// deletionStackDepth counts nested DestroyObject calls, so only the outermost call (depth
		// 1) runs AssetPoolContainer.AttachObjectsToTherePool, and nested calls made during that
		// step skip it. The decrement at the end brings the counter back to its earlier value.
		deletionStackDepth++;

		// The PoolableAsset is read first; objects whose component has an ownerPool are only
		// deactivated and left alive, while everything else is passed to Object.Destroy.
		PoolableAsset poolable = gameObject.GetComponent<PoolableAsset>();

		// Deactivation comes before the pool attach step, so the object is already inactive when
		// that step runs.
		gameObject.SetActive(false);
		
		if (deletionStackDepth == 1)
			AssetPoolContainer.AttachObjectsToTherePool(isSafeToChangeParents);
		
		if (poolable == null || poolable.ownerPool == null)
		{
			UnityEngine.Object.Destroy(gameObject);
		}

		deletionStackDepth--;
	}


	

	/// <summary>
	/// True for any ordinary number and false for NaN and both infinities; the vector and
	/// quaternion checks below require every component to pass.
	/// </summary>
	public static bool IsFinite(this float value)
	{
		return (!float.IsNaN(value) && !float.IsInfinity(value));
	}
	
	public static bool IsValidQuaternion(this Quaternion value)
	{
		return IsFinite(value.x) && IsFinite(value.y) && IsFinite(value.z) && IsFinite(value.w);
	}

	public static bool IsValidVector(this Vector3 value)
	{
		return IsFinite(value.x) && IsFinite(value.y) && IsFinite(value.z);
	}

	
	/// <summary>
	/// Returns the rotation that, applied after fromRotation in its local frame, reaches
	/// toRotation, so that fromRotation * result equals toRotation.
	/// </summary>
	public static Quaternion RotationBetween(Quaternion fromRotation, Quaternion toRotation)
	{
		return Quaternion.Inverse(fromRotation) * toRotation;
	}
	

	public static float LinearInverse(this float val)
	{
		return 1f - val;
	}


	public static float ScalarInverse(this float val)
	{
		return 1f / val;
	}


	public static Vector2 ScalarInverse2(this Vector2 val)
	{
		return new Vector2(1f / val.x, 1f / val.y);
	}


	public static Vector3 ScalarInverse3(this Vector3 val)
	{
		return new Vector3(1f / val.x, 1f / val.y, 1f / val.z); 
	}


	public static Vector2 Scale2(this Vector2 val, Vector2 by)
	{
		return Vector2.Scale(val, by);
	}

	
	public static Vector3 Scale3(this Vector3 val, Vector3 by)
	{
		return Vector3.Scale(val, by);
	}
	
	/// <summary>
	/// Turns the relative rotation into its axis scaled by the angle in degrees, usable as a torque
	/// direction and size. Example: a relative rotation reported as 270 degrees about +Y becomes 90
	/// degrees about -Y, returning (0, -90, 0). Invalid quaternions and a zero or non-finite axis
	/// return Vector3.zero.
	/// </summary>
	public static Vector3 TorqueVectorFromToRotation(Quaternion fromRotation, Quaternion toRotation)
	{
		Quaternion postRotation = Quaternion.Inverse(fromRotation) * toRotation;

		if (postRotation.IsValidQuaternion())
		{
			float rotationAmount = 0f;
			Vector3 rotationAxis = Vector3.zero;
			postRotation.ToAngleAxis(out rotationAmount, out rotationAxis);
			
			//Quaternions rotate by shortest path, so we need to account for that
			if (rotationAmount > 180)
			{
				rotationAmount = Mathf.Abs(rotationAmount - 360f);
				rotationAxis *= -1;
			}
			
			// Normalizing makes the axis unit length, so the magnitude of the result equals the
			// angle.
			if (rotationAxis.IsValidVector() && rotationAxis.sqrMagnitude > 0)
			{
				rotationAxis.Normalize();
				return rotationAxis * rotationAmount;
			}
		}
		
		return Vector3.zero;
	}
	
	public static Vector2 GetXY(this Vector3 v3)
	{
		return new Vector2(v3.x,v3.y);
	}

	public static Vector2 GetXZ(this Vector3 v3)
	{
		return new Vector2(v3.x,v3.z);
	}

	// Returns signed degrees of the vector with X axis
	public static float Angle(this Vector2 v2)
	{
		// Atan2 gives the signed angle from +X in the range -180 to 180; (0,1) gives 90 and (0,-1)
		// gives -90.
		return Mathf.Atan2(v2.y, v2.x) * Mathf.Rad2Deg;
	}


	// Returns the ratio of what is in the numerator versus what is in the denomenator, 
	// but handles the corner case where the denomenator is zero by returning 0
	public static float SafeRatio0(this float numerator, float denomenator)
	{
		// SafeRatio0 falls back to 0 and SafeRatio1 to 1 only when the denominator is exactly
		// zero; a tiny nonzero denominator still divides normally.
		if (denomenator != 0)
		{
			return numerator / denomenator;
		}

		return 0f;
	}


	public static float SafeRatio1(this float numerator, float denomenator)
	{
		if (denomenator != 0)
		{
			return numerator / denomenator;
		}

		return 1f;
	}


	/// <summary>
	/// Rotates val about point by moving into point-relative space, rotating, and moving back.
	/// </summary>
	public static Vector3 RotateAroundPoint(this Vector3 val, Quaternion rotation, Vector3 point)
	{
		return point + rotation * (val - point);
	}
		
	public static int Abs(this int val)
	{
		// Negates non-positive values directly; int.MinValue has no positive counterpart, so
		// negating it wraps and it stays negative.
		return (val > 0) ? val : -val;
	}
		
	public static float Abs(this float val)
	{
		return Mathf.Abs(val);
	}
	
	
	public static int Max(this int val, int with)
	{
		return Mathf.Max(val, with);
	}

	public static float Max(this float val, float with)
	{
		return Mathf.Max(val, with);
	}

	public static int Min(this int val, int with)
	{
		return Mathf.Min(val, with);
	}

	public static float Min(this float val, float with)
	{
		return Mathf.Min(val, with);
	}

	public static int FloorToInt(this float val)
	{
		return Mathf.FloorToInt(val);
	}

	public static float Floor(this float val)
	{
		return Mathf.Floor(val);
	}

	public static int RoundToInt(this float val)
	{
		return Mathf.RoundToInt(val);
	}

	public static int CeilToInt(this float val)
	{
		return Mathf.CeilToInt(val);
	}

	public static float Squared(this float val)
	{
		return val * val;
	}

	/// <summary>
	/// Integer wrap into 0..m-1 for positive m, including negative input: Repeat(-7, 3) is -7 -
	/// (-9) = 2.
	/// </summary>
	public static int Repeat(this int val, int m)
	{
		return val - val.RoundedFloor(m);
	}
		
	
	/// <summary>
	/// Rounds down to a multiple of length for positive length. Integer division truncates toward
	/// zero, so negative non-multiples are pushed one step further down: -7/3 is -2, giving -6,
	/// then -9. A zero length throws a divide-by-zero exception.
	/// </summary>
	public static int RoundedFloor(this int val, int length)
	{
		int retVal = (val / length) * length;
		if (val < 0 && retVal != val) retVal -= length;
		return retVal;
	}


	/// <summary>
	/// The float version relies on Floor, which already rounds toward negative infinity, so no
	/// correction step is needed.
	/// </summary>
	public static float RoundedFloor(this float val, float length)
	{
		float retVal = (val / length).Floor() * length;
		return retVal;
	}
	

	/// <summary>
	/// Unsigned values are never negative, so this is the plain remainder; m must be nonzero.
	/// </summary>
	public static uint Repeat(this uint val, uint m)
	{
		return val - val.RoundedFloor(m);
	}
	
	public static uint RoundedFloor(this uint val, uint length)
	{
		uint retVal = (val / length) * length;
		return retVal;
	}
		
	public static float Repeat(this float val, float repeat)
	{
		return Mathf.Repeat(val, repeat);
	}

	/// <summary>
	/// Signed shortest difference a - b on a cycle of length repeat, in the range above -repeat/2
	/// up to repeat/2. With repeat 360, a 10 and b 350 give 20, while a 350 and b 10 give 340,
	/// which is shifted to -20.
	/// </summary>
	public static float DeltaRepeat(float a, float b, float repeat)
	{
		float val = Mathf.Repeat(a - b, repeat);
		if (val > repeat * 0.5f) val -= repeat;
		return val;
	}

	/// <summary>
	/// Unlike Mathf.InverseLerp the result is not clamped, so t outside min..max gives values below
	/// 0 or above 1; equal min and max divide by zero.
	/// </summary>
	public static float InverseLerpUnclamped(float min, float max, float t)
	{
		return (t - min) / (max - min);
	}
		
	/// <summary>
	/// positiveScalar multiplies the step only when moving up toward a larger target, giving
	/// separate rise and fall rates; downward steps use maxDelta as given.
	/// </summary>
	public static float MoveTowards(this float val, float target, float maxDelta, float positiveScalar = 1f)
	{ 
		return Mathf.MoveTowards(val, target, maxDelta * ((target > val) ? positiveScalar : 1f));
	}

	/// <summary>
	/// Steps toward 1 when isOne is true and toward 0 otherwise. Any negative maxDownDelta,
	/// including the default -1, means the downward step reuses maxUpDelta.
	/// </summary>
	public static float MoveUnilateralTowards(this float val, bool isOne, float maxUpDelta, float maxDownDelta = -1)
	{
		if (isOne)
			return Mathf.MoveTowards(val, 1f, maxUpDelta);
		else
		{
			if (maxDownDelta < 0) maxDownDelta = maxUpDelta;
			return Mathf.MoveTowards(val, 0f, maxDownDelta);
		}
	}


	// Vector2 utils:
	public static Vector2 RadianToVector2(float radian)
	{
		// Unit vector at the given angle, measured counterclockwise from +X.
		return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
	}
	public static Vector2 DegreeToVector2(float degree)
	{
		return RadianToVector2(degree * Mathf.Deg2Rad);
	}


	/// <summary>
	/// Always shows two-digit minutes. With at least one whole hour it prefixes hours and drops
	/// seconds; otherwise it appends seconds. A span of 1h 5m 30s gives "01h 05m" and 3m 7s gives
	/// "03m 07s". Hours come from TotalHours truncated, so days fold into the hour count and 26
	/// hours gives "26h 00m".
	/// </summary>
	public static string FormattedTimeString( this System.TimeSpan span)
	{
		string ret = span.Minutes.ToString("00") + "m";
		
		int hours = (int)span.TotalHours;
		
		if (hours > 0)
			ret = hours.ToString("00") + "h " + ret;
		else
			ret+= " " + span.Seconds.ToString("00") + "s";
		
		return ret;
	}


	public static bool IsNullOrEmpty( this string val)
	{
		return string.IsNullOrEmpty(val);
	}


	public static bool IsNotNullOrEmpty( this string val)
	{
		return !string.IsNullOrEmpty(val);
	}


	public static bool IsDigit( this char c)
	{
		// Accepts ASCII '0' through '9' only; other Unicode digits return false.
		return c >= 48 && c <= 57;
	}


	/// <summary>
	/// Ordinal char-by-char match of startsWith at startingAtIndex. Returns false for a negative
	/// index, for a match that would run past the end of val, and for an empty startsWith.
	/// </summary>
	public static bool StartsWithFromIndex( this string val, int startingAtIndex, string startsWith)
	{
		if (startingAtIndex < 0 || startingAtIndex + startsWith.Length > val.Length || startsWith.Length == 0)
			return false;

		for(int i = 0; i < startsWith.Length; i++)
		{
			if (val[i + startingAtIndex] != startsWith[i])
			{
				return false;
			}
		}

		return true;
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T tmp = a;
		a = b;
		b = tmp;
	}



	/// <summary>
	/// Linear scan with Equals, so each add costs O(n); returns false and leaves the list unchanged
	/// when an equal item is already present.
	/// </summary>
	public static bool AddUnique<T>(this List<T> list, T thing)
	{
		for(int i = 0; i < list.Count; ++i)
		{
			if (list[i].Equals(thing)) return false;
		}

		list.Add(thing);
		return true;
	}

	/// <summary>
	/// Compares only with the last element, so it suppresses consecutive repeats but accepts the
	/// same value again after something else; an empty list always accepts.
	/// </summary>
	public static bool AddNew<T>(this List<T> list, T thing)
	{
		if (list.Count > 0)
		{
			if (list[list.Count-1].Equals(thing)) return false;
		}
		
		list.Add(thing);
		return true;
	}


	public static T[] RemoveAt<T>(this T[] array, int indexToRemove)
	{
		// indexToRemove must be a valid index: the new array is one shorter, and every other element is
		// copied in order.
		T[] newArray = new T[array.Length - 1];
		int newi = 0;
		for(int i = 0; i < array.Length; i++)
		{
			if (i != indexToRemove)
			{
				newArray[newi] = array[i];
				newi++;
			}
		}
		return newArray;
	}
	
	/// <summary>
	/// Always allocates a new array one longer; a null array becomes a one-element array.
	/// </summary>
	public static T[] Append<T>(this T[] array, T element)
	{
		if (array == null)
			return new T[] {element};

		T[] newArray = new T[array.Length + 1];
		Array.Copy(array, newArray, array.Length);
		newArray[array.Length] = element;
		return newArray;
	}


	/// <summary>
	/// The index is clamped into 0..Length, so for a length-3 array an index of 10 appends at 3 and
	/// -2 inserts at 0. Elements before the index are copied as they are, and the rest shift up by
	/// one.
	/// </summary>
	public static T[] InsertAt<T>(this T[] array, T element, int insertAtIndex)
	{
		if (array == null)
			return new T[] {element};

		T[] newArray = new T[array.Length + 1];
		insertAtIndex = Mathf.Clamp(insertAtIndex, 0, array.Length);
		Array.Copy(array, 0, newArray, 0, insertAtIndex);
		newArray[insertAtIndex] = element;
		if (insertAtIndex < array.Length)
			Array.Copy(array, insertAtIndex, newArray, insertAtIndex+1, array.Length-insertAtIndex);


		return newArray;
	}


	/// <summary>
	/// Array.Resize replaces the local reference with a new array whose added slots hold default
	/// values, so callers must use the returned array; the caller's own variable still refers to
	/// the old one.
	/// </summary>
	public static T[] Resize<T>(this T[] array, int newCount)
	{
		Array.Resize(ref array, newCount);
		return array;
	}


	public static bool IsNullOrEmpty<T>(this T[] array)
	{
		return array == null || array.Length == 0;
	}


	public static T RandomElement<T>( this T[] array)
	{
		if (array != null && array.Length > 0)
		{
			// Unity's integer Random.Range excludes the max, so every index 0..Length-1 can come
			// up; null or empty input yields default(T).
			return array[UnityEngine.Random.Range(0, array.Length)];
		}
		return default(T);
	}


	public static T RandomElement<T>(this List<T> array)
	{
		if (array != null && array.Count > 0)
		{
			return array[UnityEngine.Random.Range(0, array.Count)];
		}
		return default(T);
	}
	

	public static void PlayRandomSound(AudioClip[] clips)
	{
		if (clips != null && clips.Length > 0)
		{
			// Needs Camera.main to exist and carry an AudioSource; PlayOneShot lets the clip
			// overlap sounds already playing on it.
			Camera.main.GetComponent<AudioSource>().PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Length)]);
		}
	}



	/// <summary>
	/// Creates a kinematic anchor body at the world position of connectedAnvhor on connectedBody
	/// and joins them with a ConfigurableJoint whose linear motion is locked and rotation free, so
	/// the connected body can swing about that point but not move away from it. Automatic anchor
	/// setup is off, so connectedAnchor is used unchanged in connectedBody's local space.
	/// </summary>
	public static ConfigurableJoint MakeFixedJoint(string name, Rigidbody connectedBody, Vector3 connectedAnvhor)
	{
		GameObject go = new GameObject(name, typeof(Rigidbody));
		go.transform.position = connectedBody.transform.TransformPoint(connectedAnvhor);
		Rigidbody rb = go.GetComponent<Rigidbody>();
		rb.isKinematic = true;
		rb.mass = 5;
		ConfigurableJoint cj = go.AddComponent<ConfigurableJoint>();
		cj.xMotion = ConfigurableJointMotion.Locked;
		cj.yMotion = ConfigurableJointMotion.Locked;
		cj.zMotion = ConfigurableJointMotion.Locked;
		cj.angularXMotion = ConfigurableJointMotion.Free;
		cj.angularYMotion = ConfigurableJointMotion.Free;
		cj.angularZMotion = ConfigurableJointMotion.Free;
		cj.autoConfigureConnectedAnchor = false;
		cj.connectedBody = connectedBody;
		cj.connectedAnchor = connectedAnvhor;
		return cj;
	}
	


	/// <summary>
	/// Values at or below 0 always give false and values at or above 1 always give true; the second
	/// check matters because Random.value can return exactly 1, which a plain comparison would turn
	/// into false.
	/// </summary>
	public static bool RandomBool(float chanceOfTrue = 0.5f)
	{
		if (chanceOfTrue <= 0)
			return false;

		if (chanceOfTrue >= 1)
			return true;

		return UnityEngine.Random.value < chanceOfTrue;
	}

	/// <summary>
	/// Unlike NextBool, a percentage at or below 0 returns before drawing, so the generator's
	/// sequence is not advanced.
	/// </summary>
	public static bool NextBoolStrict( this System.Random rand, float percentageTrue = 0.5f)
	{
		if (percentageTrue <= 0)
			return false;

		return rand.NextUnilateral() < percentageTrue;
	}

	public static bool NextBool( this System.Random rand, float percentageTrue = 0.5f)
	{
		return rand.NextUnilateral() < percentageTrue;
	}


	/// <summary>
	/// Draws one of 10000 steps, giving 0 to 0.9999 in increments of 0.0001; 1 is never returned.
	/// </summary>
	public static float NextUnilateral( this System.Random rand)
	{
		return Mathf.Clamp01((float)rand.Next(0, 10000) / 10000);
	}

	/// <summary>
	/// Maps the unilateral draw linearly onto the range -1 to just under 1.
	/// </summary>
	public static float NextBilateral( this System.Random rand)
	{
		return Mathf.Lerp(-1, 1, rand.NextUnilateral());
	}


	/// <summary>
	/// Raises variance to a power between -1 and 1, giving a multiplier spread evenly on a log
	/// scale around 1; variance 2 gives values from 0.5 up to nearly 2.
	/// </summary>
	public static float NextScalar( this System.Random rand, float variance)
	{
		return Mathf.Pow(variance, rand.NextBilateral());
	}



	/// <summary>
	/// Random.Next has an exclusive upper bound, so any index of arr can be chosen.
	/// </summary>
	public static T NextArray<T>( this System.Random rand, T[] arr)
	{
		return arr[rand.Next(arr.Length)];
	}


	/// <summary>
	/// Prefers a MeshFilter over a SkinnedMeshRenderer and returns the shared mesh asset, so edits
	/// to it affect every user of that mesh; null when neither component is present.
	/// </summary>
	public static Mesh GetMesh(this Transform trans)
	{
		MeshFilter mfilter = trans.GetComponent<MeshFilter>();
		if (mfilter != null)
		{
			return mfilter.sharedMesh;
		}
		else
		{
			SkinnedMeshRenderer skinRenderer = trans.GetComponent<SkinnedMeshRenderer>();
			if (skinRenderer != null)
			{
				return skinRenderer.sharedMesh;
			}
		}
		return null;
	}

	
	public static T GetElementOrDefault<T>(this T[] array, int index)
	{
		if (array != null && index >= 0 && index < array.Length)
			return array[index];

		return default(T);
	}

	
	public static T GetElementOrDefault<T>(this List<T> array, int index)
	{
		if (array != null && index >= 0 && index < array.Count)
			return array[index];

		return default(T);
	}


	/// <summary>
	/// Out-of-range indexes snap to the nearest end instead of giving default; only null or empty
	/// arrays give default(T).
	/// </summary>
	public static T GetClampedElementOrDefault<T>(this T[] array, int index)
	{
		if (array == null || array.Length == 0)
			return default(T);

		return array[Mathf.Clamp(index, 0, array.Length - 1)];
	}

	
	public static T GetLastElementOrDefault<T>(this T[] array)
	{
		if (array == null || array.Length == 0)
			return default(T);

		return array[array.Length - 1];
	}
	
	public static T GetFirstElementOrDefault<T>(this T[] array)
	{
		if (array == null || array.Length == 0)
			return default(T);
		
		return array[0];
	}


	public static T GetLastElementOrDefault<T>(this List<T> array)
	{
		if (array == null || array.Count == 0)
			return default(T);
		
		return array[array.Count - 1];
	}
	
	public static T GetFirstElementOrDefault<T>(this List<T> array)
	{
		if (array == null || array.Count == 0)
			return default(T);
		
		return array[0];
	}
	
	/// <summary>
	/// Returns the first index whose element Equals the given one, or -1 when there is no match or
	/// the array is null.
	/// </summary>
	public static int IndexOf<T>(this T[] array, T element)
	{
		if (array != null)
		{
			for (int i = 0; i < array.Length; ++i)
			{
				if (element.Equals(array[i]))
				{
					return i;
				}
			}
		}
		
		return -1;
	}


	/// <summary>
	/// Reads the time of the final key; AnimationCurve keeps its keys sorted by time, so this is
	/// the latest time on the curve. A null or empty curve gives 0.
	/// </summary>
	public static float GetAnimationCurveLength(this AnimationCurve curve)
	{
		float length = 0;
		if (curve != null && curve.length > 0)
		{
			length = curve[curve.length - 1].time;
		}
		return length;
	}

	/// <summary>
	/// Non-negative remainder for positive m: for -7 mod 3, % gives -1 and adding 3 gives 2. Zero
	/// or negative m returns 0.
	/// </summary>
	public static int Mod(this int val, int m)
	{
		if (m <= 0)
			return 0;

		int ret = val % m;
		if (ret < 0) ret += m;
		return ret;
	}
	
	public static float Mod(this float val, float m)
	{
		if (m <= 0)
			return 0;
		
		float ret = val % m;
		if (ret < 0) ret += m;
		return ret;
	}
	
	public static T GetWrappedElementOrDefault<T>(this T[] array, int index)
	{
		if (array == null || array.Length == 0)
			return default(T);
		
		// Wraps any index, including negative ones, so -1 selects the last element.
		return array[index.Mod(array.Length)];

	}
	

	
	/// <summary>
	/// Depth-first, pre-order search that checks the transform itself first, then each child
	/// subtree in sibling order, returning the first name match.
	/// </summary>
	public static Transform FindDescendant(this Transform transform, string name)
	{
		if (transform != null)
		{
			if (transform.name == name)
				return transform;

			for (int i=0; i<transform.childCount; ++i)
			{
				Transform t = transform.GetChild(i).FindDescendant(name);
				if (t != null)
					return t;
			}
		}
		
		return null;
	}

	
	public static Transform FindDirectChild(this Transform transform, string name)
	{
		if (transform != null)
		{
			for (int i=0; i<transform.childCount; ++i)
			{
				Transform t = transform.GetChild(i);
				if (t.name == name)
					return t;
			}
		}
		
		return null;
	}
	
	
	public static Transform FindDirectChildWithNameStartingWith(this Transform transform, string nameStartingWith)
	{
		if (transform != null)
		{
			for (int i=0; i<transform.childCount; ++i)
			{
				Transform t = transform.GetChild(i);
				if (t.name.StartsWith(nameStartingWith))
					return t;
			}
		}
		
		return null;
	}
	

	public static Transform GetNextSibling(this Transform transform)
	{
		if (transform != null && transform.parent != null)
		{
			// Sibling indexes are positions under the same parent, so the last child and root
			// objects have no next sibling and get null.
			int nextIndex = transform.GetSiblingIndex() + 1;
			
			if (nextIndex < transform.parent.childCount)
			{
				return transform.parent.GetChild(nextIndex);
			}
		}

		return null;
	}
	
	public static GameObject FindDirectChild(this GameObject go, string name)
	{
		if (go != null)
		{
			Transform t = go.transform.FindDirectChild(name);
			
			if (t != null)
				return t.gameObject;
		}
		
		return null;
	}


	/// <summary>
	/// Toggles a trailing c1 to c2 or a trailing c2 to c1 and leaves other strings, including empty
	/// ones, unchanged; "open(" with '(' and ')' becomes "open)".
	/// </summary>
	public static string SwapEndChars(this string str, char c1, char c2)
	{
		if (str.Length > 0)
		{
			char lastChar = str[str.Length-1];

			if (lastChar == c1)
			{
				return str.Substring(0, str.Length-1) + c2;
			}
			else if (lastChar == c2)
			{
				return str.Substring(0, str.Length-1) + c1;
			}
		}

		return str;
	}


	/// <summary>
	/// Buffer shared by both HasComponent overloads; GetComponents clears and refills it on every
	/// call, which avoids allocating a new list each time.
	/// </summary>
	private static List<Component> s_getComponentArray = new List<Component>(32);
	public static bool HasComponent<T>(this Component component) where T : Component
	{
		if (component != null)
		{
			component.GetComponents<Component>(s_getComponentArray);
			for(int i = 0; i < s_getComponentArray.Count; ++i)
				if (s_getComponentArray[i] is T) return true;
		}
		
		return false;
	}
	public static bool HasComponent<T>(this GameObject go) where T : Component
	{
		if (go != null)
		{
			go.GetComponents<Component>(s_getComponentArray);
			for(int i = 0; i < s_getComponentArray.Count; ++i)
				if (s_getComponentArray[i] is T) return true;
		}
		
		return false;
	}


	/// <summary>
	/// Returns the existing component when there is one and otherwise adds one; Unity's null
	/// comparison also treats destroyed components as missing.
	/// </summary>
	public static T GetOrCreateComponent<T>(this GameObject go) where T : Component
	{
		if (go != null)
		{
			T retVal = go.GetComponent<T>();
			if (retVal == null)
				retVal = go.AddComponent<T>();

			return retVal;
		}

		return null;
	}

	public static T GetOrCreateComponent<T>(this Transform trans) where T : Component
	{
		if (trans != null)
		{
			return trans.gameObject.GetOrCreateComponent<T>();
		}
		
		return null;
	}


	/// <summary>
	/// Divides each component by the four-component length; a zero quaternion makes mag 0 and every
	/// component NaN.
	/// </summary>
	public static Quaternion Normalized(this Quaternion q)
	{
		var norm = new Quaternion();
		float mag = Mathf.Sqrt(q.w.Squared() + q.x.Squared() + q.y.Squared() + q.z.Squared());
		
		norm.w = q.w / mag;
		norm.x = q.x / mag;
		norm.y = q.y / mag;
		norm.z = q.z / mag;
		return norm;
	}

	public static float Clamp01(this float v)
	{
		return Mathf.Clamp01(v);
	}

	/// <summary>
	/// Scales down only when longer than maxMag, keeping direction: (3,4,0) with 2.5 has length 5
	/// and scalar 0.5, giving (1.5,2,0). A maxMag of 0 or less returns zero.
	/// </summary>
	public static Vector3 ClampMagnitude(this Vector3 v, float maxMag)
	{
		if (maxMag <= 0)
			return Vector3.zero;
		
		float mag = v.magnitude;
		float scalar = 1.0f;
		if (mag > maxMag)
		{
			scalar = maxMag / mag;
		}
		
		return v * scalar;
	}


	/// <summary>
	/// Ranks the three axis indexes of a vector by absolute size, and the Value properties return
	/// the signed component at each ranked index. For (1,-5,3), largest is 1, middle is 2, smallest
	/// is 0, and largestValue is -5.
	/// </summary>
	public struct Vector3ComponentOrder
	{
		public Vector3 	vector;
		public int 		largest;
		public int 		middle;
		public int 		smallest;
		
		public Vector3ComponentOrder(Vector3 _vector)
		{
			vector = _vector;
			smallest = middle = largest = 0;
			float max = float.MinValue;
			float min = float.MaxValue;
			for(int i = 0; i < 3; ++i)
			{
				// Strict comparisons keep the first index on ties for both largest and smallest.
				float abs = Abs(vector[i]);
				if (abs > max)
				{
					max = abs;
					largest = i;
				}
				if (abs < min)
				{
					min = abs;
					smallest = i;
				}
			}
			// This happens only when all three magnitudes are equal, e.g. (2,2,2): both stay 0, so
			// smallest moves to 1 and middle becomes 2, keeping the three indexes distinct.
			if (smallest == largest)
				smallest++;
			for(int i = 0; i < 3; ++i)
			{
				if (i != smallest && i != largest)
				{
					middle = i;
				}
			}
		}
		
		public float largestValue
		{
			get {
				return vector[largest];
			}
		}
		public float middleValue
		{
			get {
				return vector[middle];
			}
		}
		public float smallestValue
		{
			get {
				return vector[smallest];
			}
		}
		
		
	}
	
	
	public static float MaxAbsElement(this Vector3 v)
	{
		// Starts from 0 because absolute values are never negative; MinAbsElement starts from
		// float.MaxValue so any component replaces it.
		float bigValue = 0;
		for(int i = 0; i < 3; ++i)
		{
			bigValue = Mathf.Max(v[i].Abs(), bigValue);
		}
		
		return bigValue;
	}
	
	public static float MinAbsElement(this Vector3 v)
	{
		float bigValue = float.MaxValue;
		for(int i = 0; i < 3; ++i)
		{
			bigValue = Mathf.Min(v[i].Abs(), bigValue);
		}
		
		return bigValue;
	}
	
	
	public static void SetLocalXPosition(this Transform trans, float x)
	{
		// Transform.localPosition returns a copy, so the vector is changed locally and assigned
		// back; the Y and Z setters work the same way.
		var p = trans.localPosition;
		p.x = x;
		trans.localPosition = p;
	}
	public static void SetLocalYPosition(this Transform trans, float y)
	{
		var p = trans.localPosition;
		p.y = y;
		trans.localPosition = p;
	}
	public static void SetLocalZPosition(this Transform trans, float z)
	{
		var p = trans.localPosition;
		p.z = z;
		trans.localPosition = p;
	}
	
	
	
	
	// From Unity wiki
	public static Vector3 GetTranslation(this Matrix4x4 m)
	{
		// The translation sits in the last column of a TRS matrix.
		return new Vector3(m[0,3], m[1,3], m[2,3]);
	}
	
	public static Quaternion GetRotation(this Matrix4x4 m)
	{
		Quaternion q = Quaternion.identity;

		// Builds the rotation from the matrix's transformed up and forward directions, whose
		// lengths do not matter; when either is zero length the result stays identity.
		Vector3 up = m.MultiplyVector(Vector3.up);
		Vector3 forward = m.MultiplyVector(Vector3.forward);
		
		if (up.sqrMagnitude > 0 && forward.sqrMagnitude > 0)
			q = Quaternion.LookRotation(forward, up);
		
		return q;
	}
	
	public static Vector3 GetScale( this Matrix4x4 matrix )
	{
		// Scale magnitudes come from the basis column lengths. A negative determinant means the
		// matrix mirrors, and that sign is placed on x alone, since one flipped axis is enough to
		// express it.
		Vector3 scale = new Vector3( matrix.GetColumn(0).magnitude, matrix.GetColumn(1).magnitude, matrix.GetColumn(2).magnitude );
		
		if( matrix.determinant < 0 )
			scale.x = -scale.x;
		
		return scale;
	}
	
	
	public static Vector3 TransformLocalParentPoint(this Transform transform, Vector3 point)
	{
		if (transform == null || transform.parent == null) return point;
		
		return transform.parent.TransformPoint(point);
	}

	public static Matrix4x4 GetLocalTransformMatrix(this Transform transform)
	{
		if (transform != null)
		{
			return Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
		}

		return Matrix4x4.identity;
	}

	/// <summary>
	/// Decomposes through GetTranslation, GetRotation and GetScale, so any shear in localMtx cannot
	/// be represented and is not kept.
	/// </summary>
	public static void SetLocalTransformMatrix(this Transform transform, Matrix4x4 localMtx)
	{
		if (transform != null)
		{
			transform.localPosition = localMtx.GetTranslation();
			transform.localRotation = localMtx.GetRotation();
			transform.localScale = localMtx.GetScale();
		}
	}

	/// <summary>
	/// Lengthens v to minLength when it is shorter, keeping direction. A zero vector has no
	/// direction and becomes straight up at minLength, so (0,0.5,0) with minLength 2 becomes
	/// (0,2,0).
	/// </summary>
	public static Vector3 MinLength( this Vector3 v, float minLength)
	{
		Vector3 retVal = v;
		float vectorLength = retVal.magnitude;
		if (vectorLength > 0)
		{
			if (vectorLength < minLength)
				retVal = retVal * minLength / vectorLength;
		}
		else
		{
			retVal = Vector3.up*minLength;
		}
		
		return retVal;
	}

	
	
	public static float RandomScalar(float variance)
	{
		// Same log-scale spread as NextScalar, but drawn from Unity's global generator.
		return Mathf.Pow(variance, UnityEngine.Random.value * 2 - 1);
	}
	
	public static float Sign(this bool b)
	{
		return (b)?1f:-1f;
	}
	
	/// <summary>
	/// The tolerance is inclusive; the Vector3 form checks every axis separately, which is a
	/// per-axis box test rather than a distance test.
	/// </summary>
	public static bool IsAbout(this float val, float isAbout, float epsilon = .001f)
	{
		return (val - isAbout).Abs() <= epsilon;
	}
	
	public static bool IsAbout(this Vector3 val, Vector3 isAbout, float epsilon = .001f)
	{
		return val.x.IsAbout(isAbout.x, epsilon) && val.y.IsAbout(isAbout.y, epsilon) && val.z.IsAbout(isAbout.z, epsilon);
	}
	
	
	
	public static void Play( this AudioClip clip, AudioMixerType mixerGroup, float vol = 1)
	{
		MainCamera.PlaySound(clip, mixerGroup, vol);
	}
	public static void PlayUI( this AudioClip clip, float vol = 1)
	{
		MainCamera.PlaySound(clip, AudioMixerType.UI, vol);
	}

	
	public static string GetPath(this Transform current) 
	{
		// Builds a slash-separated path from the root down with a leading slash, e.g.
		// "/Root/Arm/Hand"; recursion depth equals hierarchy depth.
		if (current.parent == null)
			return "/" + current.name;
		return current.parent.GetPath() + "/" + current.name;
	}


	// Button Utility
	public static bool IsVisible( this MainButtons.ButtonState state)
	{
		// A null state counts as not visible, as does a visibility of 0 or less.
		return state != null && state.visibility > 0;
	}



	/// <summary>
	/// Searches static methods of either visibility and binds the first one whose name matches, so
	/// with overloads the choice depends on reflection order. Returns null when nothing matches,
	/// and CreateDelegate throws if the found method's signature does not fit T.
	/// </summary>
	public static T GetStaticDelegateWithName<T>( Type type, string nameOfMethod) where T : class 
	{
		
		var allMethodInfo = type.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		foreach (var methodInfo in allMethodInfo)
		{
			if (methodInfo.Name == nameOfMethod)
			{
				T retVal = Convert.ChangeType(Delegate.CreateDelegate(typeof(T), null, methodInfo), typeof(T)) as T;

				return retVal;
			}
		}
		
		return null;
	}



	public static bool IsCurrentlySelected(this Component comp)
	{
		return comp != null && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == comp.gameObject;
	}


	/// <summary>
	/// Parses the first run of digits in SystemInfo.operatingSystem up to the next dot, so "Mac OS
	/// X 10.15.7" gives 10, and 0 when there are no digits. When no dot follows, the substring runs
	/// to the end, and int.Parse throws unless that remainder is all digits.
	/// </summary>
	public static int operatingSystemMajorVersion
	{
		get
		{
			int version = 0;
			var strVersion = SystemInfo.operatingSystem;
			int versionStart = strVersion.IndexOfAny("0123456789".ToCharArray());
			
			if (versionStart >= 0) {
				int versionEnd = strVersion.IndexOf('.', versionStart);
				if (versionEnd < versionStart) versionEnd = strVersion.Length;
				version = int.Parse(strVersion.Substring(versionStart, versionEnd - versionStart));
			}
			return version;
		}
	}

	/// <summary>
	/// Converting to Color32 scales each channel to a 0..255 byte; alpha is dropped, so opaque red
	/// gives "#FF0000".
	/// </summary>
	public static string ToRGBHex(this Color c) {
		Color32 c32 = c;
		return string.Format("#{0:X2}{1:X2}{2:X2}", c32.r, c32.g, c32.b);
	}	
	
	public static bool IsWorldPointInView(this Camera cam, Vector3 point)
	{
		Vector3 pos = cam.WorldToViewportPoint(point);
		// z > 0 means the point is in front of the camera; x and y must lie within the viewport's
		// 0..1 range, with the lower edge excluded.
		return pos.z > 0f && pos.x > 0f && pos.x <= 1f && pos.y > 0f && pos.y <= 1f;
	}

	/// <summary>
	/// Gives the same count as the params CountTruths, using a lambda that captures retValue.
	/// </summary>
	public static int CountIf(params bool[] p)
	{
		int retValue = 0;
		Array.ForEach(p, x => retValue += x ? 1 : 0);
		return retValue;
	}


	/// <summary>
	/// Always returns the full normalized rectangle (0,0,1,1).
	/// </summary>
	public static Rect GetRelativeSafeArea()
	{
		Vector2 position = Vector2.zero;
		Vector2 size = Vector2.one;

		return new Rect(position.x, position.y, size.x, size.y);
	}

	static List<MonoBehaviour> s_monoBehaviours = new List<MonoBehaviour>();
	/// <summary>
	/// Fires each clip event whose time falls in the half-open window [minTime, maxTime), so
	/// back-to-back windows never fire an event twice. For each such event it looks on gameObject's
	/// MonoBehaviours for a public method named functionName. It invokes that method on the first
	/// behaviour whose method takes no parameters or one string, UnityEngine.Object-compatible,
	/// float or int parameter, passing the matching event field.
	/// </summary>
	public static void TriggerAnimationEvents(float minTime, float maxTime, GameObject gameObject, AnimationState animationState)
	{
		if (animationState.clip != null)
		{
			foreach(AnimationEvent animationEvent in animationState.clip.events)
			{
				if (animationEvent.time >= minTime && animationEvent.time < maxTime)
				{
					// The shared buffer is refilled for every matching event.
					gameObject.GetComponents<MonoBehaviour>(s_monoBehaviours);
					
					for (int i = 0; i < s_monoBehaviours.Count; ++i)
					{
						var m = s_monoBehaviours[i];
						try
						{
							var method = m.GetType().GetMethod(animationEvent.functionName);
							
							if (method != null)
							{
								var paramList = method.GetParameters();
								if (paramList != null && paramList.Length > 0)
								{
									if (paramList.Length == 1)
									{
										if (paramList[0].ParameterType == typeof(string))
										{
											method.Invoke(m, new object[] {animationEvent.stringParameter});
											// break stops after the first behaviour that handled
											// the event; methods with two or more parameters or an
											// unsupported single type are passed over and the
											// search continues.
											break;
										}
										else if (typeof(UnityEngine.Object).IsAssignableFrom(paramList[0].ParameterType))
										{
											method.Invoke(m, new object[] {animationEvent.objectReferenceParameter});
											break;
										}
										else if (paramList[0].ParameterType == typeof(float))
										{
											method.Invoke(m, new object[] {animationEvent.floatParameter});
											break;
										}
										else if (paramList[0].ParameterType == typeof(int))
										{
											method.Invoke(m, new object[] {animationEvent.intParameter});
											break;
										}
									}
								}
								else
								{
									method.Invoke(m, null);
									break;
								}
							}
						}
						catch(Exception)
						{
							// Any exception in the lookup or in the invoked method, such as an
							// ambiguous overload, lands here and logs this message, and the loop
							// then tries the next behaviour.
							Debug.LogError("Cannot find animation event method : " + animationEvent.functionName);
						}
					}
					
				}
			}
		}
	}
}
