/// <summary>
/// Reserves integer ranges for recorded event ids: one resurrection id, death types from 100 and up
/// to ten foot positions from 200, with conversions between death types and ids.
/// </summary>
public static class RecordedEventId {
	public const int Resurect = 11;

	public const int DeathTypesStart = 100;
	public const int DeathTypesEnd = DeathTypesStart + 99;

	public const int FootPosition = 200;
	public const int MaxPossibleFeet = 10;
	public static bool IsEventIdFootPosition(int eventId) {
		return eventId >= FootPosition && eventId < FootPosition + MaxPossibleFeet;
	}

	public static int GetEventIdForDeathType(BiPed.DeathType deathType) {
		return (int)deathType + DeathTypesStart;
	}
	public static BiPed.DeathType GetDeathTypeForEventId(int eventId) {
		// Ids outside the death-type range give NotDead, e.g. 103 maps to death type 3.
		if (eventId >= DeathTypesStart && eventId < DeathTypesStart + (int)BiPed.DeathType.Count) {
			return (BiPed.DeathType) (eventId - DeathTypesStart);
		}

		return BiPed.DeathType.NotDead;
	}
}
