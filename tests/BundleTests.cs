/*
 * Checks how vehicle, costume and logo prefabs are loaded from asset bundles. It covers which
 * bundle each item comes from, that a costume's Game path is tried before its Common path, and
 * that each bundle is read once with common.base first. It also covers what the title logo lookup
 * returns for each kind of name. Models and Parts list child names, so loaded hierarchies are
 * compared by name, and bundle loads are found through their log lines.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BundleTests : GameTest
{
	static string[] Models(string path)
	{
		// Returns the child names under a scene path, in sibling order.
		Transform t = Engine.Find(path).transform;
		return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name).ToArray();
	}

	static string[] Parts(GameObject model)
	{
		return Enumerable.Range(0, model.transform.childCount).Select(i => model.transform.GetChild(i).name).ToArray();
	}

	[Fact]
	public void GarageShowsEquippedVehicleAndCostumeOnPlinths()
	{
		Launch();
		GameData.SetVehicleUnlocked(3);
		GameData.SetVehicle(3);
		GameData.SetCostumeUnlocked(8);
		GameData.SetCostume(1, 8);
		GameData.SetDriver(1);
		// Scene 3 is the garage. Sixty frames give it time to build the plinths from the saved
		// vehicle, costume and driver.
		Engine.LoadScene(3);
		Engine.Frames(60);
		// An existing child precedes the spawned clone on the vehicle plinth.
		Assert.Equal(new[] { "Sparkles", "DuneBuggy(Clone)" }, Models("Garage/VehiclePlinth/Vehicle"));
		// SetDriver(1) shows the second driver plinth, wearing costume 8 as set for driver 1.
		Assert.Equal(new[] { "Vampire(Clone)" }, Models("Garage/DriverPlinth/Driver2"));
		Assert.True(Engine.Find("Garage/DriverPlinth/Driver2").activeInHierarchy);
		Assert.True(LogHas("BundleCache: loading bundle vehicles.desert"));
		Assert.True(LogHas("BundleCache: loading bundle costumes.halloween"));
	}

	[Fact]
	public void CostumeTriesRootPathBeforeCommon()
	{
		Launch();
		// The extra bundle holds the astronaut only under Common.
		Assert.Contains("Helmet", Parts(BrakesBundleManager.LoadCostumePrefabSync(CostumeInfoSet.instance.GetData(9))));
		// Writing a costumes.halloween file in the save folder's gamedata gives Vampire a layout
		// under both the Common and Game paths. Loading costume 8 then returns the Root part,
		// which shows that the Game path wins.
		File.WriteAllText(Path.Combine(saveFolder, "gamedata", "costumes.halloween"),
			"=== Assets/Resources/Common/Costumes/Jo/Vampire.layout\nVampire\n  Common\n" +
			"=== Assets/Resources/Game/Costumes/Jo/Vampire.layout\nVampire\n  Root\n");
		Assert.Equal(new[] { "Root" }, Parts(BrakesBundleManager.LoadCostumePrefabSync(CostumeInfoSet.instance.GetData(8))));
	}

	[Fact]
	public void EachBundleLoadsOnceAfterCommonBaseAndUnthemedItemsUseExtra()
	{
		Launch();
		VehicleInfoSet vehicles = VehicleInfoSet.instance;
		CostumeInfoSet costumes = CostumeInfoSet.instance;
		string[] names =
		{
			BrakesBundleManager.LoadVehiclePrefabSync(vehicles.GetData(8)).name,
			BrakesBundleManager.LoadVehiclePrefabSync(vehicles.GetData(9)).name,
			BrakesBundleManager.LoadVehiclePrefabSync(vehicles.GetData(0)).name,
			BrakesBundleManager.LoadVehicleGhostPrefabSync(vehicles.GetData(0)).name,
			BrakesBundleManager.LoadCostumeGhostPrefabSync().name,
			BrakesBundleManager.LoadVehiclePrefabSync(vehicles.GetData(1)).name,
			BrakesBundleManager.LoadCostumePrefabSync(costumes.GetData(9)).name,
			BrakesBundleManager.LoadCostumePrefabSync(costumes.GetData(0)).name,
			BrakesBundleManager.LoadCostumePrefabSync(costumes.GetData(2)).name,
		};
		Assert.Equal(new[] { "RocketSleigh", "GolfCart", "Hatchback", "GhostCar", "GhostBlue_M", "Minivan", "Astronaut", "Casual", "IceCreamMan" }, names);
		// 28 is the length of the "BundleCache: loading bundle " prefix, so what remains is the
		// bundle name.
		string[] loads = Engine.Log.Where(l => l.StartsWith("BundleCache: loading bundle ")).Select(l => l.Substring(28)).ToArray();
		// Nine prefabs need only six loads. Vehicles 8 and 9 share vehicles.extra, vehicles 0 and
		// 1 share vehicles.suburbs, the costume ghost needs no new bundle, and costumes 0 and 2
		// share costumes.suburbs.
		Assert.Equal(new[] { "common.base", "vehicles.extra", "vehicles.suburbs", "vehicles.ghosts", "costumes.extra", "costumes.suburbs" }, loads);
	}

	[Theory]
	[InlineData(null, "TitleLogo")]
	[InlineData("", "TitleLogo")]
	[InlineData("Gold", "TitleLogoGold")]
	[InlineData("Silver", null)]
	public void TitleLogoComesFromLogosBundle(string name, string expected)
	{
		Launch();
		// A null or empty name gives the plain TitleLogo, and Gold gives TitleLogoGold. A name
		// with no matching sprite gives null, and common.logos is loaded in every case.
		Sprite logo = BrakesBundleManager.LoadTitleLogo(name);
		Assert.Equal(expected, logo ? logo.name : null);
		Assert.True(LogHas("BundleCache: loading bundle common.logos"));
	}
}
