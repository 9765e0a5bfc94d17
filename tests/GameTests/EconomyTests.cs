using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace GameTests
{
	public class EconomyTests
	{
		readonly ITestOutputHelper o;
		public EconomyTests(ITestOutputHelper o) { this.o = o; }
		[Fact]
		public void Explore()
		{
			GameRunner.EnsureStarted();
			Economy e = Economy.Instance();
			o.WriteLine($"menu={MenuRoot.Instance().GetCurrentMenuName()} popup={MenuRoot.Instance().IsPopupShown()} queued={MenuRoot.Instance().IsPopupQueued()} safe={PlayerProfile.Instance().IsSafeToShowPopup()}");
			o.WriteLine($"coins={e.Coins} prem={e.Premium} xp={e.Xp} lvl={e.XpLevelTruncated} next={e.XpForNextLevel} cap={e.GetStoreCapacity()} used={e.GetStoreUsed()}");
			o.WriteLine(string.Join(",", e.GetAllResources().Select(kv => kv.Key + "=" + kv.Value)));
			o.WriteLine("people avail " + GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());
			o.WriteLine("path " + UnityEngine.Application.persistentDataPath);
			o.WriteLine(string.Join("\n", System.IO.Directory.GetFiles(UnityEngine.Application.persistentDataPath)));
			e.Xp = e.XpForNextLevel;
			GameRunner.Step(30);
			o.WriteLine($"menu={MenuRoot.Instance().GetCurrentMenuName()} lvl={e.XpLevelTruncated} coins={e.Coins} showing={MenuLayerHUDLevelUp.IsShowing()}");
			o.WriteLine(string.Join(" | ", GameRunner.Errors));
		}
	}
}
