using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Builds a plane from its (already upgraded) PlaneCfg. The model's art is a blank placeholder
    /// "Visual" with a renderer and a collider; "Guns" and "BombDropper" are the weapon joints,
    /// pointing along the plane's forward, and "NameTextPointer" anchors the HUD name marker.
    /// </summary>
    public static class PlaneConstructor
    {
        public enum ConstructionContext
        {
            /// <summary>
            /// The hangar's showcase: a new object placed at the given transform, with no flight,
            /// weapons or health.
            /// </summary>
            Shop,
            /// <summary>
            /// A plane of a match: the parts are added to the given transform's own object (the
            /// network object of the planeRoot prefab).
            /// </summary>
            Battle
        }

        public class ConstructionProfile
        {
            public ConstructionContext context;
            public PlaneCfg planeCfg;
        }

        public static GameObject Construct(ConstructionProfile profile, Transform at)
        {
            PlaneCfg cfg = profile.planeCfg;
            GameObject go;
            if (profile.context == ConstructionContext.Battle)
            {
                go = at.gameObject;
            }
            else
            {
                go = new GameObject("Plane_" + cfg.id);
                go.transform.position = at.position;
                go.transform.rotation = at.rotation;
            }

            Transform root = go.transform;
            Transform visual = AddChild(root, "Visual");
            visual.gameObject.AddComponent<MeshRenderer>();
            visual.gameObject.AddComponent<SphereCollider>().radius = 1.5f;
            AddChild(root, "NameTextPointer");

            WarPlane plane = go.AddComponent<WarPlane>();
            plane.constructionCfg = cfg;
            plane.visual = visual;
            if (profile.context == ConstructionContext.Shop)
                return go;

            AddChild(root, "Guns");
            // Under the belly, clear of the plane's own collider, which bombs can hit.
            AddChild(root, "BombDropper").localPosition = new Vector3(0f, -3f, 0f);

            Destructible destructible = go.AddComponent<Destructible>();
            destructible.Init(cfg.uiHealth, new float[] { 1f, 1f, 1f });
            plane.destructible = destructible;

            PlaneMovementController flight = go.AddComponent<PlaneMovementController>();
            flight.parameters = cfg.flightParameters;
            plane.flightController = flight;

            WeaponController weapons = go.AddComponent<WeaponController>();
            weapons.parentPlane = plane;
            weapons.SetWeapon(WeaponSlot.Gun, cfg.gunCfg);
            weapons.SetWeapon(WeaponSlot.Bomb, cfg.bombCfg);
            plane.weaponController = weapons;

            return go;
        }

        private static Transform AddChild(Transform parent, string name)
        {
            Transform child = new GameObject(name).transform;
            child.parent = parent;
            child.localPosition = Vector3.zero;
            child.localRotation = Quaternion.identity;
            return child;
        }
    }
}
