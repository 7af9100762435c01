using UnityEngine;

public class TopBar : MonoBehaviour {

	public dfLabel Money;
	public dfProgressBar Fuel;

	public void UpdateTopBar()
	{
		Money.Text = Account.instance.ConvertMoney(Account.instance.Money);
		// Ten fuel fill the bar, as in InterfaceManager's fuel progress.
		Fuel.Value = 0.1f * Account.instance.Fuel;
	}
}
