/*
 * Tracks experience points in an XorInt and derives the level from needExps, a list of cumulative
 * thresholds. UpdateNeedExps turns per-level amounts into running totals with a leading 0 and a
 * trailing -1 marker. level counts how far through that list the experience reaches.
 */
using UnityEngine;

using System.Collections.Generic;
using net.talvira.unity5;

namespace net.talvira.unity5 {
	public class Experience {
		private XorInt experience;
		private int experienceSeed = 3456;
		public List<int> needExps = new List<int>();

		private int _lastCheckLevel = -1;
		private int _lastCheckExperience = -1;

		public Experience() {
			experience = new XorInt(experienceSeed, 0);
		}

		public Experience(List<int> exps) {
			experience = new XorInt(experienceSeed, 0);
			UpdateNeedExps (exps);
		}

		public int level {
			get {
				// Cached by experience value, so the loop reruns only when experience changes
				// or UpdateNeedExps drops the cache.
				if (_lastCheckExperience == experience.intvalue) {
					return _lastCheckLevel;
				}
				int result = -1;
				// With needExps [0, 10, 30, -1] and 15 experience, 0 and 10 are passed and 30 ends
				// the loop, giving level 2.
				foreach(int ex in needExps) {
					result++;
					if (experience.intvalue < ex) {
						break;
					}
				}
				_lastCheckExperience = experience.intvalue;
				_lastCheckLevel = result;
				return result;
			}
		}

		private bool isLevelMax {
			get {
				return nextLevelExp == -1;
			}
		}

		private int nextLevelExp {
			get {
				return needExps [level];
			}
		}

		private int nextLevelExpInCurrentLevel {
			get {
				return nextLevelExp - currentLevelExp;
			}
		}

		private int currentLevelExp {
			get {
				return needExps [level - 1];
			}
		}
		private int expInCurrentLevel {
			get {
				return experience.intvalue - currentLevelExp;
			}
		}


		public void UpdateNeedExps( List<int> exps ){
			_lastCheckExperience = -1;	// the cached level was for the old thresholds
			int result = 0;
			needExps.Add (0);
			for (int i = 0; i < exps.Count; i++) {
				int ex = exps [i];
				if (ex <= 0) {
					needExps.Add (-1);
					break;
				}
				// The last amount becomes the -1 marker and is never added, so [10, 20, 5] yields
				// [0, 10, 30, -1]; a non-positive amount ends the list early in the same way.
				if (i == exps.Count - 1) {
					needExps.Add (-1);
					break;
				}
				result += ex;
				needExps.Add (result);
			}
		}
		
	}
}
