/// <summary>
/// Indexes of ObstacleObject.soundCollections, which holds the web stuck then unstuck sounds.
/// </summary>
public enum Sounds
{
	Web_Stuck,
	Web_Unstuck,
}
