// Stand-in for REPOLib, the enemy registration library: RegisterEnemy makes each spawn object
// loadable through Resources, points the setup at it and keeps the setup; every EnemyDirector
// takes the kept setups into its tiers when it wakes.
using System.Collections.Generic;
using UnityEngine;
using REPOLib.Objects.Sdk;

namespace REPOLib.Objects.Sdk
{
    public class EnemyContent : ScriptableObject
    {
#pragma warning disable CS0649 // set through reflection, by the mod
        private EnemySetup _setup;
        private List<GameObject> _spawnObjects;
#pragma warning restore CS0649

        public EnemySetup Setup => _setup;
        public IReadOnlyList<GameObject> SpawnObjects => _spawnObjects;
    }
}

namespace REPOLib.Modules
{
    public static class Enemies
    {
        internal static readonly List<EnemySetup> Registered = new();

        public static void RegisterEnemy(EnemyContent enemyContent)
        {
            var setup = enemyContent.Setup;
            foreach (var prefab in enemyContent.SpawnObjects)
            {
                var path = "Enemies/" + prefab.name;
                Resources.registry[path] = prefab;
                setup.spawnObjects.Add(new PrefabRef { ResourcePath = path });
            }
            Registered.Add(setup);
        }
    }
}
