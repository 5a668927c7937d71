/*
 * Declares an Awake method contract, tagged with an InjectInterface attribute naming
 * TerrainObstacleTrigger.
 */
using InjectionLibrary.Attributes;

namespace TellaVex;

[InjectInterface(typeof(TerrainObstacleTrigger))]
public interface IAwake {
	void Awake();
}
