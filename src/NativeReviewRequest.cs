using UnityEngine;

/// <summary>
/// Asks the platform to show its rate-this-app dialog; with no platform here the request is logged.
/// </summary>
public static class NativeReviewRequest {
	public static void RequestReview() {
		Debug.Log("NativeReviewRequest: review requested");
	}
}
