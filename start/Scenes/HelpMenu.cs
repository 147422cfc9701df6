/*
 * Builds the help overlay: two fading pages, one for enemies and one for items. Each has a scroll
 * list with one sample row and an info panel that the row's switcher fills. The two pages are then
 * handed to HelpMenu in that order.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The "HelpMenu" overlay: the enemy page and the item page, each a list (a sample row that the page copies) and an info panel.</summary>
public static class HelpMenuScene
{
	public static void Build()
	{
		var canvas = Make.OverlayCanvas();
		Make.EventSystem();
		var gray = new Color(0.2f, 0.2f, 0.2f, 1f);

		var enemys = Page("EnemyPage", canvas, "てき", out var enemyContent);
		var enemyInfo = Make.Obj<HelpEnemyInfo>("EnemyInfo", enemys.gameObject);
		var texts = new Text[4];
		var images = new Image[4];
		// Four description texts and four images, kept in matching arrays so index i of each
		// belongs to the same entry.
		for (int i = 0; i < 4; i++)
		{
			texts[i] = Make.Text("EnemyLv" + i, enemyInfo.gameObject);
			images[i] = Make.Ui<Image>("EnemyImage" + i, enemyInfo.gameObject);
		}
		Make.Set(enemyInfo, "unknownColor", gray);
		Make.Set(enemyInfo, "descText", texts);
		Make.Set(enemyInfo, "image", images);
		Make.Set(enemyInfo, "bossImage", Make.Ui<Image>("BossImage", enemyInfo.gameObject));
		// The sample row lives inside the list content and points at the info panel; the page is
		// given this row as the one it copies.
		var enemyRow = Row<HelpEnemyItemSwitcher>(enemyContent);
		Make.Set(enemyRow, "info", enemyInfo);
		var enemyPage = enemys.gameObject.AddComponent<HelpPageEnemys>();
		Make.Set(enemyPage, "enemySample", enemyRow);
		Make.Set(enemyPage, "content", enemyContent);

		var items = Page("ItemPage", canvas, "どうぐ", out var itemContent);
		var itemInfo = Make.Obj<HelpItemInfo>("ItemInfo", items.gameObject);
		// The item info has its own sprite bundle, with 32×32 cells on a 320×320 texture, separate
		// from the dungeon's 16×16 item bundle.
		var bundle = itemInfo.gameObject.AddComponent<ItemSpriteBundle>();
		Make.Set(bundle, "itemTexture", Make.Texture(320, 320));
		Make.Set(bundle, "unknownTexture", Make.Texture(160, 64));
		Make.Set(bundle, "spriteSize", new Vector2Int(32, 32));
		Make.Set(itemInfo, "bundle", bundle);
		Make.Set(itemInfo, "unknownColor", gray);
		Make.Set(itemInfo, "image", Make.Ui<Image>("ItemImage", itemInfo.gameObject));
		Make.Set(itemInfo, "icon", Make.Ui<Image>("ItemIcon", itemInfo.gameObject));
		Make.Set(itemInfo, "descText", Make.Text("ItemDesc", itemInfo.gameObject));
		var itemRow = Row<HelpItemItemSwitcher>(itemContent);
		Make.Set(itemRow, "info", itemInfo);
		var itemPage = items.gameObject.AddComponent<HelpPageItems>();
		Make.Set(itemPage, "itemSample", itemRow);
		Make.Set(itemPage, "content", itemContent);

		var menu = Make.Obj<HelpMenu>("HelpMenu", canvas);
		// The page order here is enemies first, then items.
		Make.Set(menu, "pages", new[] { enemys, items });
	}

	/// <summary>A sliding page with its title and a scrolling list.</summary>
	static HudPresenterFade Page(string name, GameObject canvas, string title, out RectTransform content)
	{
		var page = Make.Ui<CanvasGroup>(name, canvas).gameObject.AddComponent<HudPresenterFade>();
		Make.Text(name + "Title", page.gameObject, title);
		var list = Make.Ui<ScrollRect>(name + "List", page.gameObject);
		list.gameObject.AddComponent<ScrollToSelected>();
		content = Make.Obj<RectTransform>(name + "Content", list.gameObject);
		list.content = content;
		return page;
	}

	/// <summary>The sample row: its text, the selectable and the switcher that fills the info panel.</summary>
	static T Row<T>(RectTransform content) where T : HelpItemSwitcher
	{
		var text = Make.Text("Row", content.gameObject);
		var item = text.gameObject.AddComponent<HelpMenuItem>();
		// Explicit navigation with no neighbours set means that no Unity automatic navigation
		// applies to the row.
		item.navigation = new Navigation { mode = Navigation.Mode.Explicit };
		var switcher = text.gameObject.AddComponent<T>();
		Make.Set(item, "switcher", switcher);
		return switcher;
	}
}
