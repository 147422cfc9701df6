/// <summary>
/// Names the game's scenes: title, dungeon, ending and game over.
/// </summary>
public enum FriendsScenes {
    TitleScene,
    DungeonScene,
    EndingScene,
    GameOverScene,
}
