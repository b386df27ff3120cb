using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

public class RuleTests {
	[Fact]
	public void Probe() {
		var sw = System.Diagnostics.Stopwatch.StartNew();
		var dir = Path.Combine(Path.GetTempPath(), "rt_" + Guid.NewGuid().ToString("N"));
		var mc = GameScene.Build(new SceneOptions { saveDir = dir });
		PlayerLoop.Run(1);
		File.AppendAllText("/tmp/rt/log", "\n" + "build+1s " + sw.ElapsedMilliseconds);
		PlayerLoop.Run(60);
		File.AppendAllText("/tmp/rt/log", "\n" + "61s " + sw.ElapsedMilliseconds + " exc=" + PlayerLoop.exceptionCount + " lv=" + mc.level + " exist=" + mc.charaManager.CountExistChara());
	}
}
