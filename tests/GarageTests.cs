using UnityEngine;
using Xunit;

/// <summary>The menu scene "Garage", driven through the host as a player does.</summary>
public class GarageTests : GameTest
{
    [Fact]
    public void StartShowsTheSavedProfile()
    {
        StartWith(() =>
        {
            PlayerPrefsElite.SetInt("Money", 12345);
            PlayerPrefsElite.SetInt("Fuel", 7);
            PlayerPrefsElite.SetInt("CurrentCar", 1);
            PlayerPrefs.SetInt("ViperUnlocked", 1);
            PlayerPrefs.SetInt("ViperCarColor", 2);
            PlayerPrefs.SetInt("RateCounter", 3);
        });
        Run("wait 3");

        Assert.Equal(12345, Account.instance.Money);
        Assert.Contains("Money: 12.345", Shown());
        Assert.Equal(0.7f, Control<dfProgressBar>("Fuel").Value, 3);
        Assert.True(Account.instance.Cars[1].DealerModel.activeSelf);
        Assert.False(Account.instance.Cars[0].DealerModel.activeSelf);
        Assert.Equal("Black", Account.instance.Cars[1].MenuMaterial.mainTexture.name);
        Assert.Equal(-600f, Control<dfControl>("RaceButton").Position.y, 1);
        Assert.True(LevelSelect.instance.TutorialWindow.IsVisible);
        Assert.True(Control<dfSprite>("RateScreen").IsVisible);
        Assert.Contains("AdmobAd: LoadInterstitialAd", output);
    }

    [Fact]
    public void AValueWhoseCheckFailsIsIgnored()
    {
        StartWith(() =>
        {
            PlayerPrefsElite.SetInt("Money", 500);
            PlayerPrefs.SetInt("Money", 90000);
            PlayerPrefs.SetInt("Fuel", 3);
        });

        Assert.Equal(0, Account.instance.Money);
        Assert.Equal(10, Account.instance.Fuel);
    }

    [Fact]
    public void NoRatePromptOrAdOnceDeclinedOrBought()
    {
        StartWith(() =>
        {
            PlayerPrefs.SetInt("RateCounter", 5);
            PlayerPrefs.SetInt("NoRate", 1);
            PlayerPrefs.SetInt("Ads", 1);
            PlayerPrefs.SetInt("TutorialState", (int)Account.Tutorial.Complete);
        });
        Run("wait 3");

        Assert.False(Control<dfSprite>("RateScreen").IsVisible);
        Assert.False(LevelSelect.instance.TutorialWindow.IsVisible);
        Assert.DoesNotContain("AdmobAd: LoadInterstitialAd", output);
    }
}
