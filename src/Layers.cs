/// <summary>
/// The game's layers. Default and UI are Unity's built-in numbers; the game's own start at 8.
/// </summary>
public static class Layers
{
    public static readonly Layer Default = new Layer(0);
    public static readonly Layer UI = new Layer(5);
    /// <summary>
    /// The game's own layers run 8 to 20 with no number shared, so their Mask values combine with
    /// |: Ground | Player gives 512 | 1024 = 1536.
    /// </summary>
    public static readonly Layer World = new Layer(8);
    public static readonly Layer Ground = new Layer(9);
    public static readonly Layer Player = new Layer(10);
    public static readonly Layer PlayerCorpse = new Layer(11);
    public static readonly Layer PlayerChaser = new Layer(12);
    public static readonly Layer PlayerOpponent = new Layer(13);
    public static readonly Layer PlayerBystander = new Layer(14);
    /// <summary>
    /// Each index must stay below 32, as Mask shifts a 32-bit int; Car's 15 gives 32768.
    /// </summary>
    public static readonly Layer Car = new Layer(15);
    public static readonly Layer Car_Wheel = new Layer(16);
    public static readonly Layer Cuttable = new Layer(17);
    public static readonly Layer SkySphere = new Layer(18);
    public static readonly Layer UI_World3D = new Layer(19);
    public static readonly Layer UI_ScreenSpace3D = new Layer(20);
}
