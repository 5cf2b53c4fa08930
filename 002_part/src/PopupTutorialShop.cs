/*
 * Tutorial tip whose shop button opens the specials shop page, then dismisses the tip.
 */
using UnityEngine;

public class PopupTutorialShop : PopupTutorial 
{
	private void open_shop_button_clicked()
	{
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.SpecialsShopScreen);
		dismiss();
	}
}
