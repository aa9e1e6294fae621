// The main scene's badge menu, entered from the character select's Badges button and the end of
// a run's "buy a badge" button.
using UnityEngine;

public static partial class MainScene
{
    // The list of badges in front of the character, its texts, the coins, the owned count and the
    // buy/wear and back buttons.
    static BadgeSelectMenu BuildBadgeSelect(Game game, Transform parent)
    {
        Button("Badges", game.characterTurnTable.uiCanvas.transform, () => game.IsInBadgeSelect = true, null);
        var menu = Add<BadgeSelectMenu>("BadgeSelectMenu", parent);
        Transform t = menu.transform;
        menu.cameraOffset = new Vector3(0f, 0.5f, 0f);
        menu.m_distanceBetweenBadges = 1.5f;
        menu.badgeView = Obj("BadgeView", t).transform;
        menu.badgeView.localPosition = new Vector3(0f, 1.5f, 1.5f);
        menu.leftArrowPos = Obj("LeftArrow", t).transform;
        menu.rightArrowPos = Obj("RightArrow", t).transform;
        menu.canvas = Obj("Canvas", t, true).transform as RectTransform;
        menu.buttonCanvasOffset = Obj("Buttons", menu.canvas, true).transform as RectTransform;
        menu.acceptButton = Button("AcceptBadge", menu.buttonCanvasOffset, menu.AcceptPressed, null);
        Button("BadgesBack", menu.buttonCanvasOffset, menu.BackPressed, null);
        menu.coinCanvasOffset = Obj("Coins", menu.canvas, true).transform as RectTransform;
        Add<NumericCounter>("CoinCounter", menu.coinCanvasOffset).valueSource = NumericCounter.ValueSource.Coins;
        menu.countCanvasOffset = Obj("Count", menu.canvas, true).transform as RectTransform;
        menu.badgeCounter = Text("Counter", menu.countCanvasOffset, null);
        menu.badgeTitle = Text("Title", menu.canvas, null);
        menu.badgeDesc = Text("Description", menu.canvas, null);
        menu.badgeToGo = Add<FontRendererExtended>("ToGo", menu.canvas);
        return menu;
    }
}
