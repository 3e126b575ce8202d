/*
 * Builds the actor and effect prefabs of the game scene in code and stores each one in the manager
 * field that holds it. GameManager gets the character models, disc, player, decoy, bars and hit
 * effects. LevelManager gets the powerup and boundary line, ParticleManager its pooled effects,
 * CellManager the fire and ice cells and two leaf bursts, and DecalManager the splat decal. Build
 * has to run before Charger, because it fills the static s_Effects that Charger reads, and it
 * makes the disc before the player that takes it. The small helpers (Mesh, PS, Trigger, Timer,
 * Shield) are called by every builder and go through B for objects, renderers, colliders, layers
 * and masks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using B = Start.Build;

namespace Start
{
    /// <summary>
    /// The actor and effect prefabs of "GameScene", as the editor would have made them: the
    /// player, the decoy, one character model per CharacterType with its hats and death pieces,
    /// the disc with its grenade and blast, the powerup, the health and hint bars, and the
    /// particle effects the managers play; plus the level boundary line of the scene. Each is
    /// handed to the inspector field that holds it. Art is a blank placeholder.
    /// </summary>
    public static class ActorPrefabs
    {
        // World sizes: an actor's body is ~0.75 across its radius, a disc 0.5.
        const float BodyRadius = 0.75f;
        /// <summary>
        /// The trigger radii below are handed to Trigger and B.Circle. DamageRadius (0.85) is a
        /// little wider than BodyRadius (0.75), so the damage trigger reaches just past the solid
        /// body.
        /// </summary>
        const float DamageRadius = 0.85f;
        const float MeleeRadius = 2f;
        const float ShieldRadius = 1.5f;
        const float PickupRadius = 1.25f;
        const float DisarmRadius = 2.5f;
        const float ReviveRadius = 1.5f;
        /// <summary>
        /// Used only by ExplosionPrefab for the grenade blast's trigger circle.
        /// </summary>
        const float BlastRadius = 3.5f;

        /// <summary>The effect prefabs every actor copies into itself on Start.</summary>
        class ActorEffects
        {
            /// <summary>
            /// ActorBody copies each field into the matching actor field, so every actor built here
            /// points at the same effect prefabs.
            /// </summary>
            public ParticleSystem onFire, frozenParticles, dustTrail, slidingPFX;
            public Animator frozenBlock;
        }

        /// <summary>
        /// Set by Build and read by Charger. Before Build runs it is null, and ActorBody's
        /// fx.onFire would then throw.
        /// </summary>
        static ActorEffects s_Effects;

        public static void Build(Scenes.GameSceneRefs refs)
        {
            var gm = refs.gameManager;
            // Assigns the local and the static in one expression, so the player and decoy lambdas
            // and later Charger calls share one set of effects.
            var fx = s_Effects = B.Prefab(() => new ActorEffects
            {
                onFire = PS("OnFirePFX", null, true),
                frozenParticles = PS("FrozenParticlesPFX"),
                dustTrail = PS("DustTrailPFX"),
                slidingPFX = PS("SlidingPFX"),
                frozenBlock = FrozenBlock(),
            });

            // Built once and handed to every character prefab, so each character's hats field
            // refers to this same array.
            var hats = B.Prefab(HatPrefabs);
            gm.characterPrefabs = B.Prefab(() =>
            {
                var list = new List<Character>();
                // One prefab per CharacterType value, added in the order Enum.GetValues returns
                // (by value).
                foreach (CharacterType type in Enum.GetValues(typeof(CharacterType)))
                    list.Add(CharacterPrefab(type, hats));
                return list;
            });
            gm.discPrefab = B.Prefab(DiscPrefab);
            // The lambda reads gm.discPrefab, so this line has to follow the disc line above it.
            gm.playerPrefab = B.Prefab(() => PlayerPrefab(fx, gm.discPrefab));
            gm.decoyPrefab = B.Prefab(() => DecoyPrefab(fx));
            gm.healthBarPrefab = B.Prefab(HealthBarPrefab);
            gm.hintBarPrefab = B.Prefab(HintBarPrefab);
            // VFXRico.Emit waits main.startLifetime.constantMax before recycling. The 0.4 lifetime
            // given here is therefore how long a burst stays out of the pool.
            gm.VFXRico = B.Prefab(() => PS("VFXRico", null, false, 0.4f).gameObject.AddComponent<VFXRico>());
            // The length becomes the Y scale of the line mesh: 1 for the normal line, 0.5 for the
            // mini one.
            gm.impactLine = B.Prefab(() => ImpactLinePrefab("ImpactLine", 1f));
            gm.impactLineMini = B.Prefab(() => ImpactLinePrefab("ImpactLineMini", 0.5f));

            refs.levelManager.powerupPrefab = B.Prefab(PowerupPrefab);
            // Not made through B.Prefab. It is a live object under the scene root that
            // LevelManager holds directly.
            refs.levelManager.levelBoundaryLine = BoundaryLine(refs.root);

            refs.particleManager.pfxPrefabs = B.Prefab(ParticleEffects);

            var cm = refs.cellManager;
            // Fire cells sit on the "Fire" layer with a box trigger and flames. Ice cells are a
            // bare tile on "Default".
            cm.fireCellPrefab = B.Prefab(() => CellPrefab("FireCell", "m_fire", true));
            cm.iceCellPrefab = B.Prefab(() => CellPrefab("IceCell", "m_ice", false));
            // The leaf bursts are scene effects that CellManager moves to each burst and emits.
            cm.leafBurstPFX = PS("LeafBurstPFX", refs.root);
            cm.autumnLeafBurstPFX = PS("AutumnLeafBurstPFX", refs.root);

            refs.decalManager.splatDecalPrefab = B.Prefab(() =>
            {
                // The decal lives on the "Decal" layer, with its mesh as a child and SplatDecal on
                // the root.
                var go = B.Obj("SplatDecal").Layer("Decal");
                Mesh("Splat", go.transform, "m_splat");
                return go.AddComponent<SplatDecal>();
            });
        }

        // ---------------------------------------------------------------- small parts

        static GameObject Mesh(string name, Transform parent, string material, Vector3 position = default, bool active = true)
        {
            // The active state is set last, so an inactive mesh is still fully built and only
            // waits to be shown.
            var go = B.Obj(name, parent, position);
            B.Renderer<MeshRenderer>(go, material);
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// The defaults give a one-shot, 0.6 s, active system with no parent.
        /// </summary>
        static ParticleSystem PS(string name, Transform parent = null, bool loop = false, float lifetime = 0.6f, bool active = true)
        {
            var ps = B.Particles(name, parent, loop);
            var main = ps.main;
            main.startLifetime = lifetime;
            // A one-shot system lasts exactly its particle lifetime; for example, lifetime 0.25
            // gives duration 0.25. A looping system repeats every 1 s, whatever its lifetime.
            main.duration = loop ? 1f : lifetime;
            // Deactivating comes after the main module is set, so hidden effects carry the same
            // settings when switched on.
            ps.gameObject.SetActive(active);
            return ps;
        }

        /// <summary>A trigger circle child on "Default" with its forwarder, as Player.cs/Actor.cs find them.</summary>
        static Collider2D Trigger<T>(Transform parent, string name, float radius, bool enabled, Vector3 position = default) where T : Component
        {
            // The tag is the object's own name, so each name passed here has to exist as a tag in
            // the project, or Unity throws when the tag is set.
            var go = B.Obj(name, parent, position).Tag(name).Layer("Default");
            var circle = B.Circle(go, radius, true);
            // Callers choose the starting state: the damage and pickup triggers start on; the
            // melee, shield and disarm triggers start off.
            circle.enabled = enabled;
            // The forwarder component of type T sits on the same object as the circle, so it
            // receives that circle's trigger events.
            go.AddComponent<T>();
            return circle;
        }

        /// <summary>A floating timer: a Canvas with its Animator, and a "Time" clock Image.</summary>
        static Image Timer(Transform parent, string name, Vector3 position)
        {
            var ui = B.UI(name, parent);
            ui.transform.localPosition = position;
            ui.AddComponent<Canvas>();
            ui.AddComponent<Animator>();
            // Only the clock Image is returned. Callers that need the Canvas reach it through
            // clock.transform.parent, as DecoyPrefab does.
            var clock = B.AddUI<Image>("Time", ui.transform);
            clock.sprite = B.Sprite("timer_fill");
            return clock;
        }

        static OutOfBoundsArrow Arrow(Transform parent)
        {
            // Starts hidden, 2 units above the actor and slightly nearer in z.
            var arrow = Mesh("OutOfBoundsArrow", parent, "m_arrow", new Vector3(0f, 2f, -0.1f), false);
            return arrow.AddComponent<OutOfBoundsArrow>();
        }

        static GameObject Shield(Transform appearance)
        {
            // Parented to the appearance, hidden, and scaled to three times its mesh. DecoyPrefab
            // reads the Animator added here as its shieldAnimator.
            var shield = Mesh("Shield", appearance, "Shield", new Vector3(0f, 0f, -0.75f), false);
            shield.transform.localScale = Vector3.one * 3f;
            shield.AddComponent<Animator>();
            return shield;
        }

        /// <summary>Sets a private [SerializeField] field, as the inspector does.</summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        // ---------------------------------------------------------------- actors

        /// <summary>
        /// What every actor has: its body collider and layers, the damage and melee triggers, the
        /// appearance (aim assistant, actor effects), the shadow, the dash trail and the effect
        /// prefabs it copies on Start.
        /// </summary>
        static void ActorBody(Actor actor, ActorEffects fx)
        {
            // Layer and Tag return the GameObject, so they chain. Charger later overrides these
            // two with "Enemy"; child triggers keep "Default".
            var go = actor.gameObject.Layer("Player").Tag("Player");
            var t = go.transform;
            // Called without the trigger flag used elsewhere, so this is the one solid circle of
            // the body.
            actor.physicsCollider = B.Circle(go, BodyRadius);
            // The actor moves itself; the body makes its colliders one and lets them meet the level's.
            go.AddComponent<Rigidbody2D>();
            actor.damageCollider = Trigger<DamageCollider>(t, "DamageCollider", DamageRadius, true);
            // One unit ahead of the body and off until a melee turns it on.
            actor.meleeCollider = Trigger<MeleeCollider>(t, "MeleeCollider", MeleeRadius, false, new Vector3(0f, 1f, 0f));

            // Each mask is built from layer names. A name with no matching layer would leave that
            // layer out of the mask.
            actor.obstacleLayer = B.Mask("Obstacle");
            actor.playerLayer = B.Mask("Player");
            actor.floorLayers = B.Mask("Floor", "MovingFloor", "WetFloor");
            actor.destructablesLayer = B.Mask("Props");
            actor.triggerLayers = B.Mask("Plant", "Particle3D");

            // The appearance transform is the parent for the aim assistant, the ActorPFX holder,
            // the shield, and the trails and character models added by the builders.
            actor.appearance = B.Obj("Appearance", t).transform;
            var aim = B.Obj("AimAssistant", actor.appearance, new Vector3(0f, 2f, -0.1f));
            B.Renderer<SpriteRenderer>(aim, "m_aimassistant");
            B.Obj("ActorPFX", actor.appearance);
            actor.shadow = Mesh("Shadow", t, "m_shadow", new Vector3(0f, 0f, 0.2f));
            // The dash trail loops and is parented to the root, not the appearance.
            actor.dashTrail = PS("DashTrail", t, true);

            actor.onFirePFXPrefab = fx.onFire;
            actor.frozenParticlesPrefab = fx.frozenParticles;
            actor.dustTrailPrefab = fx.dustTrail;
            actor.slidingPFXPrefab = fx.slidingPFX;
            actor.frozenBlockPrefab = fx.frozenBlock;
        }

        static Animator FrozenBlock()
        {
            // The Ice mesh is a child, so the Animator on the root moves the whole block.
            var go = B.Obj("FrozenBlock");
            Mesh("Ice", go.transform, "m_ice");
            return go.AddComponent<Animator>();
        }

        /// <summary>
        /// The player: InterpolatedTransform first, then Player and PlayerInput, the updater last
        /// (it records the pose after the actor moved). Bots get PlayerAI added by GameManager.
        /// </summary>
        static Player PlayerPrefab(ActorEffects fx, Disc disc)
        {
            var go = B.Obj("Player");
            var t = go.transform;
            // The InterpolatedTransform is added before Player so it exists when Player's field is
            // assigned; the updater is added last, after every other component.
            var interpolated = go.AddComponent<InterpolatedTransform>();
            var player = go.AddComponent<Player>();
            player.interpolatedTransform = interpolated;
            player.playerInput = go.AddComponent<PlayerInput>();
            // ActorBody runs after the components are added, because it sets the layer and tag on
            // this same object and fills fields inherited from Actor.
            ActorBody(player, fx);
            var app = player.appearance;

            // Shield and disarm start disabled; pickup starts enabled so a dropped disc can be
            // collected at once.
            player.shieldCollider = Trigger<ShieldCollider>(t, "ShieldCollider", ShieldRadius, false);
            player.pickupCollider = Trigger<PickupCollider>(t, "PickupCollider", PickupRadius, true);
            player.disarmCollider = Trigger<DisarmCollider>(t, "DisarmCollider", DisarmRadius, false);
            // The insides and death circles get their own objects, because each needs its own
            // layer ("PlayerInsides", "PlayerDeath"). Both start disabled.
            var insides = B.Obj("InsidesCollider", t).Layer("PlayerInsides");
            player.insidesCollider = B.Circle(insides, 0.3f, true);
            player.insidesCollider.enabled = false;
            var death = B.Obj("DeathCollider", t).Layer("PlayerDeath");
            player.deathCollider = B.Circle(death, ReviveRadius, true);
            player.deathCollider.enabled = false;

            // UIRevive hangs under the death object rather than the player root, 2 units nearer
            // the camera.
            Timer(death.transform, "UIRevive", new Vector3(0f, 0f, -2f));
            // These three timers share one offset above the head.
            Timer(t, "UITimer", new Vector3(0f, 1.5f, -2f));
            Timer(t, "UISlimed", new Vector3(0f, 1.5f, -2f));
            Timer(t, "UIGoldenTimer", new Vector3(0f, 1.5f, -2f));

            player.shield = Shield(app);
            // The Glow is a child of the retrieve effect, so it moves with it.
            var retrieve = PS("RetrievePFX", app, true);
            PS("Glow", retrieve.transform, true);

            player.revivingPFX = PS("RevivingPFX", t, true);
            player.meleeTrailRight = PS("MeleeTrailRight", app, false, 0.25f);
            player.meleeTrailLeft = PS("MeleeTrailLeft", app, false, 0.25f);
            // The seeker, golden and faster-movement effects start inactive. Note the field types
            // differ: goldenDiscPFX takes the Transform, the two golden player fields the
            // GameObject.
            player.seekerPFX = PS("SeekerPFX", t, true, 1f, false);
            player.goldenDiscPFX = PS("GoldenDiscPFX", t, true, 1f, false).transform;
            player.goldenPlayerPFX = PS("GoldenPlayerPFX", t, true, 1f, false).gameObject;
            player.goldenWinPFX = PS("GoldenWinPFX", t, false, 1f, false).gameObject;
            player.timeImmunePFX = PS("TimeImmunePFX", t, true);
            player.illuminatePFX = PS("IlluminatePFX", t);
            player.skullPFX = PS("SkullPFX", t, false, 1f);
            player.moveFasterPFX = PS("MoveFasterPFX", t, true, 0.5f, false);

            player.alertBar = MakeAlertBar(t);
            player.outOfBoundsArrow = Arrow(t);
            // The player holds the disc prefab's GameObject, not the Disc component.
            player.discPrefab = disc.gameObject;
            Disguises(player);

            // Added last, after every other component of the player.
            go.AddComponent<InterpolatedTransformUpdater>();
            return player;
        }

        static AlertBar MakeAlertBar(Transform parent)
        {
            var ui = B.UI("AlertBar", parent);
            // Sits 2.5 above the actor, higher than the timers at 1.5.
            ui.transform.localPosition = new Vector3(0f, 2.5f, -2f);
            ui.AddComponent<Canvas>();
            var bar = ui.AddComponent<AlertBar>();
            bar.anim = ui.AddComponent<Animator>();
            bar.image = B.AddUI<Image>("Alert", ui.transform);
            // One sprite per AlertType, named "alert_" plus the type name. The array index matches
            // the order Enum.GetNames returns, which is by value.
            var names = Enum.GetNames(typeof(AlertBar.AlertType));
            bar.alertSprites = new Sprite[names.Length];
            for (int i = 0; i < names.Length; i++)
                bar.alertSprites[i] = B.Sprite("alert_" + names[i]);
            return bar;
        }

        /// <summary>
        /// Hide and Seek props the player can turn into: one inactive model per disguise type
        /// under the animated "Disguise" object.
        /// </summary>
        static void Disguises(Player player)
        {
            var root = B.Obj("Disguise", player.transform);
            // The animator and the obstacle transform are the same "Disguise" object.
            player.disguiseAnimator = root.AddComponent<Animator>();
            player.disguiseObstacle = root.transform;
            var list = new List<Player.Disguise>();
            foreach (Player.DisguiseType type in Enum.GetValues(typeof(Player.DisguiseType)))
            {
                // None has no model, so the array holds one entry fewer than the enum has values.
                if (type == Player.DisguiseType.None) continue;
                var model = Mesh(type.ToString(), root.transform, "m_disguise", default, false);
                list.Add(new Player.Disguise { type = type, gameObject = model });
            }
            player.disguises = list.ToArray();
        }

        /// <summary>The decoy: a player look-alike driven by DecoyAI through DecoyInput.</summary>
        static Decoy DecoyPrefab(ActorEffects fx)
        {
            var go = B.Obj("Decoy");
            var t = go.transform;
            var interpolated = go.AddComponent<InterpolatedTransform>();
            var decoy = go.AddComponent<Decoy>();
            decoy.interpolatedTransform = interpolated;
            decoy.decoyInput = go.AddComponent<DecoyInput>();
            // DecoyAI's input field is not public, so Set fills it by reflection with the same
            // DecoyInput the decoy uses.
            Set(go.AddComponent<DecoyAI>(), "decoyInput", decoy.decoyInput);
            ActorBody(decoy, fx);

            decoy.shield = Shield(decoy.appearance);
            decoy.shieldAnimator = decoy.shield.GetComponent<Animator>();
            var clock = Timer(t, "UIGoldenTimer", new Vector3(0f, 1.5f, -2f));
            // The Timer's Canvas is the clock's parent. Set writes it, the clock and the golden
            // effect into the decoy's non-public fields.
            Set(decoy, "goldenTimeUI", clock.transform.parent.GetComponent<Canvas>());
            Set(decoy, "goldenTimeUIClock", clock);
            Set(decoy, "goldenPlayerPFX", PS("GoldenPlayerPFX", t, true, 1f, false).gameObject);
            // The decoy gets only the shield, golden timer, golden effect, speed effect and arrow.
            // It has none of the player's triggers, timers or disguises.
            decoy.moveFasterPFX = PS("MoveFasterPFX", t, true, 0.5f, false);
            decoy.outOfBoundsArrow = Arrow(t);

            go.AddComponent<InterpolatedTransformUpdater>();
            return decoy;
        }

        /// <summary>
        /// A charger enemy standing in a level scene: Charger with ChargerAI, wearing a character
        /// model. The model is set up before the scene wakes its objects, since the charger's
        /// OnEnable resets it; ChargerAI initialises itself (Init on enable, path settings on Start).
        /// </summary>
        public static Charger Charger(Transform level, Vector2 position, CharacterType look)
        {
            var go = B.Obj("Charger", level, position);
            var interpolated = go.AddComponent<InterpolatedTransform>();
            var charger = go.AddComponent<Charger>();
            charger.interpolatedTransform = interpolated;
            // Needs s_Effects, so Build has to have run first.
            ActorBody(charger, s_Effects);
            // Comes after ActorBody, which tags the root "Player". Reversing the two lines would
            // leave the charger counted as a player.
            go.Layer("Enemy").Tag("Enemy");
            charger.meleeTrail = PS("MeleeTrail", charger.appearance, false, 0.25f);
            charger.exclamPFX = PS("ExclamPFX", go.transform);
            charger.questionPFX = PS("QuestionPFX", go.transform);
            charger.stunnedPFX = PS("StunnedPFX", go.transform, true, 1f, false);
            // Needs GameManager's characterPrefabs, which Build fills, and uses
            // GameManager.Instance directly rather than Singleton<GameManager>.
            charger.character = UnityEngine.Object.Instantiate(GameManager.Instance.GetCharacterPrefab(look), charger.appearance);
            // The actor link is set before InitCharacter, and Gameplay mode is used where menu
            // cards use Menu.
            charger.character.actor = charger;
            charger.character.InitCharacter(Character.CharacterMode.Gameplay);
            // Added after the character model exists, and before the updater.
            go.AddComponent<ChargerAI>();
            go.AddComponent<InterpolatedTransformUpdater>();
            return charger;
        }

        // ---------------------------------------------------------------- characters

        static Hat[] HatPrefabs() => new[]
        {
            HatPrefab(HatType.Cap, Hat.Attachment.Head, true, false),
            HatPrefab(HatType.Beanie, Hat.Attachment.Head, true, false),
            HatPrefab(HatType.TopHat, Hat.Attachment.Head, true, true),
            HatPrefab(HatType.Bow, Hat.Attachment.Hip, false, false),
            HatPrefab(HatType.Crown, Hat.Attachment.Head, false, true),
        };

        static Hat HatPrefab(HatType type, Hat.Attachment attachment, bool hideHair, bool tall)
        {
            // The material name is the type in lower case, for example HatType.TopHat gives
            // "m_hat_tophat".
            var go = Mesh("Hat_" + type, null, "m_hat_" + type.ToString().ToLowerInvariant());
            var hat = go.AddComponent<Hat>();
            hat.hatType = type;
            hat.hatAttachment = attachment;
            hat.hideHair = hideHair;
            hat.isTall = tall;
            return hat;
        }

        static CharacterPlayer AddCharacterClass(GameObject go, CharacterType type)
        {
            // Chooses the component class for the root. Most types have a class of the same name.
            switch (type)
            {
                case CharacterType.Banana: return go.AddComponent<CharacterBanana>();
                case CharacterType.BubbleTea: return go.AddComponent<CharacterBubbleTea>();
                case CharacterType.Burger: return go.AddComponent<CharacterBurger>();
                case CharacterType.Carrot: return go.AddComponent<CharacterCarrot>();
                case CharacterType.Chips: return go.AddComponent<CharacterChips>();
                case CharacterType.Chocolate: return go.AddComponent<CharacterChocolate>();
                case CharacterType.Coffee: return go.AddComponent<CharacterCoffee>();
                case CharacterType.Donut: return go.AddComponent<CharacterDonut>();
                case CharacterType.Eggplant: return go.AddComponent<CharacterEggplant>();
                case CharacterType.Grapes: return go.AddComponent<CharacterGrapes>();
                case CharacterType.HotSauce: return go.AddComponent<CharacterHotSauce>();
                case CharacterType.Milk: return go.AddComponent<CharacterMilk>();
                case CharacterType.PaddlePop: return go.AddComponent<CharacterPaddlePop>();
                // Sushi uses CharacterFish, so the class name does not follow the type name here.
                case CharacterType.Sushi: return go.AddComponent<CharacterFish>();
                // The rest have no class of their own. CharacterDefault is not a CharacterPlayer
                // (Player.SetAppearanceColors casts to it) and needs an actor even in menus.
                default: return go.AddComponent<CharacterPlayer>();
            }
        }

        /// <summary>
        /// A character model: the class for its type on the root, the Animator on "Model" (the
        /// actor lifts that transform), the body, hip, head and hands, a disc and a mini disc
        /// hidden in each hand, the face, the hats, and the pieces its deaths need.
        /// </summary>
        static Character CharacterPrefab(CharacterType type, Hat[] hats)
        {
            var go = B.Obj("Character_" + type);
            var c = AddCharacterClass(go, type);
            c.characterType = type;
            // Spreads default colours evenly round the hue wheel. If the enum held 12 values,
            // value 3 would give hue 3/12 = 0.25.
            float hue = (int)type / (float)Enum.GetValues(typeof(CharacterType)).Length;
            c.colorDefault = Color.HSVToRGB(hue, 0.6f, 0.95f);
            // The team colours are the same for every character.
            c.colorTeamOne = new Color(0.95f, 0.3f, 0.25f);
            c.colorTeamTwo = new Color(0.2f, 0.55f, 0.95f);

            var model = B.Obj("Model", go.transform).transform;
            c.anim = model.gameObject.AddComponent<Animator>();
            var body = Mesh("Body", model, "m_char", new Vector3(0f, 0f, -0.75f));
            Mesh("Headband", body.transform, "m_headband", new Vector3(0f, 0f, -0.5f));
            c.hipJoint = B.Obj("Hip", model, new Vector3(0f, 0f, -0.5f)).transform;
            c.headJoint = B.Obj("Head", model, new Vector3(0f, 0f, -1.4f)).transform;
            c.leftHandJoint = B.Obj("LeftHand", model, new Vector3(-0.7f, 0.2f, -0.7f)).transform;
            // The right hand is not kept in a field; it only parents the right discs.
            var rightHand = B.Obj("RightHand", model, new Vector3(0.7f, 0.2f, -0.7f)).transform;
            c.leftDisc = Mesh("LeftDisc", c.leftHandJoint, "m_disc", default, false);
            c.rightDisc = Mesh("RightDisc", rightHand, "m_disc", default, false);
            c.leftMiniDisc = Mesh("LeftMiniDisc", c.leftHandJoint, "m_disc", default, false);
            c.rightMiniDisc = Mesh("RightMiniDisc", rightHand, "m_disc", default, false);
            // Mini discs are half the size of the normal ones and start hidden like them.
            c.leftMiniDisc.transform.localScale = c.rightMiniDisc.transform.localScale = Vector3.one * 0.5f;
            c.face = Mesh("Face", c.headJoint, "m_face", new Vector3(0f, 0.4f, 0f)).GetComponent<Renderer>();

            c.hats = hats;
            // Sprite names use the lower-case type, for example Banana gives "banana_lobby_idle".
            string sprite = type.ToString().ToLowerInvariant();
            c.lobbySpriteIdle = B.Sprite(sprite + "_lobby_idle");
            c.lobbySpriteHappy = B.Sprite(sprite + "_lobby_happy");
            c.scoresSpriteIdle = B.Sprite(sprite + "_scores_idle");
            c.bodyNormal = new[] { body };
            // The sliced body is hidden and sits nearer the back of the model than the normal
            // body's -0.75.
            c.bodySliced = new[] { Mesh("BodySliced", model, "m_char", new Vector3(0f, 0f, -0.4f), false) };

            // Milk accepts a CharacterBubbleTea, so CharacterBubbleTea is a CharacterMilk. Its
            // case has to come before the Milk case, because C# rejects a case that an earlier one
            // already covers.
            switch (c)
            {
                case CharacterCoffee coffee:
                    // Coffee and HotSauce: fixed slice directions, the main body's first.
                    coffee.extraSlices = Slices(model, 2);
                    // Three directions for one main body plus two extra slices.
                    coffee.sliceVectors = new[] { new Vector2(0f, -1f), new Vector2(-1f, 0.5f), new Vector2(1f, 0.5f) };
                    coffee.milkPourPFX = PS("PourPFX", model, true).gameObject;
                    coffee.milkSplatPFX = PS("SplatPFX", model).gameObject;
                    coffee.milkDecalPositions = DecalPoints(go.transform, 3);
                    // The class is shared, so the liquid colour is chosen by type: red for
                    // HotSauce, brown otherwise.
                    coffee.coffeeLiquidColor = type == CharacterType.HotSauce ? new Color(0.8f, 0.15f, 0.05f) : new Color(0.35f, 0.2f, 0.1f);
                    break;
                case CharacterBubbleTea tea:
                    tea.extraSlices = Slices(model, 3);
                    tea.hair = new[] { Mesh("Straw", c.headJoint, "m_char") };
                    Milk(tea, model, go.transform);
                    break;
                case CharacterMilk milk:
                    Milk(milk, model, go.transform);
                    break;
                case CharacterCarrot carrot:
                    // Carrot, Chocolate, Grapes (at most three pieces).
                    carrot.extraSlices = Slices(model, type == CharacterType.Carrot ? 2 : 3);
                    // Types without leaves get an empty array rather than null.
                    carrot.hair = type == CharacterType.Carrot ? new[] { Mesh("Leaves", c.headJoint, "m_char") } : new GameObject[0];
                    break;
                case CharacterChips chips:
                    // The chips mesh is visible and sits further forward than the body.
                    chips.chipsNormal = Mesh("Chips", model, "m_char", new Vector3(0f, 0f, -1.2f));
                    chips.extraSlices = Slices(model, 3);
                    chips.slicedPFX = PS("SlicedPFX", model);
                    break;
                case CharacterFish fish:
                    // The fins and tail are visible parts of the model, not death pieces.
                    fish.mouthPlate = Mesh("MouthPlate", c.headJoint, "m_face").GetComponent<Renderer>();
                    fish.limbs = new[] { Mesh("LeftFin", model, "m_char"), Mesh("RightFin", model, "m_char"), Mesh("Tail", model, "m_char") };
                    break;
            }
            return c;
        }

        static void Milk(CharacterMilk milk, Transform model, Transform root)
        {
            // Shared by Milk and BubbleTea: pour and splat effects, a hidden liquid surface and
            // three decal points.
            milk.milkPourPFX = PS("PourPFX", model, true).gameObject;
            milk.milkSplatPFX = PS("SplatPFX", model).gameObject;
            milk.liquidSurface = Mesh("LiquidSurface", model, "m_char", new Vector3(0f, 0f, -1.2f), false);
            milk.milkDecalPositions = DecalPoints(root, 3);
        }

        /// <summary>Death pieces: inactive slices with a trigger on "Particle3D" that debris code kicks about.</summary>
        static DeathSlice[] Slices(Transform model, int count)
        {
            var slices = new DeathSlice[count];
            for (int i = 0; i < count; i++)
            {
                // Slices are centred on x and step back in z. With count 3, x is -0.4, 0, 0.4 and
                // z is -0.6, -0.9, -1.2.
                var piece = Mesh("Slice" + i, model, "m_char", new Vector3((i - (count - 1) * 0.5f) * 0.4f, 0f, -0.6f - i * 0.3f), false);
                // "Particle3D" is also in the actors' trigger layers and in the disc's collision
                // masks.
                piece.Layer("Particle3D");
                B.Circle(piece, 0.3f, true);
                slices[i] = piece.AddComponent<DeathSlice>();
                // Each slice stops against the "Obstacle" layer.
                slices[i].obstacleLayers = B.Mask("Obstacle");
            }
            return slices;
        }

        /// <summary>Where a spilt character prints its puddle decals, with their sizes.</summary>
        static Transform[] DecalPoints(Transform root, int count)
        {
            var points = new Transform[count];
            for (int i = 0; i < count; i++)
            {
                // Points sit evenly on a circle of radius 0.8. With count 3 they are at 0°, 120°
                // and 240°, scaled 1.5, 1.2 and 0.9.
                float angle = i * Mathf.PI * 2f / count;
                points[i] = B.Obj("DecalPoint" + i, root, new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * 0.8f).transform;
                points[i].localScale = Vector3.one * (1.5f - i * 0.3f);
            }
            return points;
        }

        // ---------------------------------------------------------------- disc, powerup

        /// <summary>
        /// The disc: a trigger circle tagged "Disc" on "Projectile" (it moves itself by casts),
        /// its spinning model, effect children, an inactive grenade and the blast prefab.
        /// </summary>
        static Disc DiscPrefab()
        {
            var go = B.Obj("Disc").Tag("Disc").Layer("Projectile");
            var t = go.transform;
            var interpolated = go.AddComponent<InterpolatedTransform>();
            var disc = go.AddComponent<Disc>();
            disc.interpolatedTransform = interpolated;
            // The trigger radius is Projectile's shared constant, not a value of this file.
            disc.projectileCollider = B.Circle(go, Projectile.projectileColliderRadius, true);
            go.AddComponent<Rigidbody2D>();
            disc.obstacleLayer = B.Mask("Obstacle");
            disc.playerLayer = B.Mask("Player");
            // Once dropped, the disc no longer meets "Projectile", so loose discs pass through
            // each other.
            disc.collisionLayers = B.Mask("Default", "Projectile", "Plant", "Particle3D");
            disc.collisionLayersDropped = B.Mask("Default", "Plant", "Particle3D");

            var model = B.Obj("Model", t);
            disc.discAnimator = model.AddComponent<Animator>();
            disc.discRenderer = B.Renderer<MeshRenderer>(model, "m_disc");
            disc.pfxDiscSpin = PS("SpinPFX", t, true);
            disc.retrievePFX = PS("RetrievePFX", t, true, 0.6f, false);
            disc.controlledPFX = PS("ControlledPFX", t, true, 0.6f, false);
            disc.controlledBoundaryPFX = PS("ControlledBoundaryPFX", t, true, 0.6f, false);
            disc.drillingPFX = PS("DrillingPFX", t, true);
            disc.goldenDiscPFX = PS("GoldenDiscPFX", t, true, 1f, false).gameObject;
            disc.goldenDiscSpawnPFX = PS("GoldenDiscSpawnPFX", t, false, 1f, false).gameObject;

            // Hidden and tagged "Grenade"; each disc carries its own instance.
            var grenade = Mesh("Grenade", t, "m_grenade", default, false).Tag("Grenade");
            disc.grenadeInstance = grenade.AddComponent<Grenade>();
            // Built directly, not through B.Prefab, so each DiscPrefab call makes its own blast
            // object.
            disc.explosionPrefab = ExplosionPrefab();

            go.AddComponent<InterpolatedTransformUpdater>();
            return disc;
        }

        /// <summary>The grenade's blast: a short-lived trigger circle tagged "Explosion".</summary>
        static GameObject ExplosionPrefab()
        {
            // Not on "Default": the blast is a root collider, and level switches (which meet the
            // actors' child triggers on "Default") expect every non-projectile toucher to have a parent.
            var go = B.Obj("Explosion").Tag("Explosion").Layer("Hazard");
            // A trigger circle of radius 3.5 with a Rigidbody2D, so it reports touches on its own.
            B.Circle(go, BlastRadius, true);
            go.AddComponent<Rigidbody2D>();
            PS("BlastPFX", go.transform, false, 1f);
            go.AddComponent<Explosion>();
            return go;
        }

        static GameObject PowerupPrefab()
        {
            // A one-unit trigger on "Collectables", with the same interpolation order as the
            // actors: InterpolatedTransform, then Powerup, then the updater last.
            var go = B.Obj("Powerup").Tag("Powerup").Layer("Collectables");
            B.Circle(go, 1f, true);
            go.AddComponent<Rigidbody2D>();
            Mesh("Box", go.transform, "m_powerup", new Vector3(0f, 0f, -0.5f));
            var interpolated = go.AddComponent<InterpolatedTransform>();
            go.AddComponent<Powerup>().interpolatedTransform = interpolated;
            go.AddComponent<InterpolatedTransformUpdater>();
            return go;
        }

        // ---------------------------------------------------------------- bars

        static HealthBar HealthBarPrefab()
        {
            var ui = B.UI("HealthBar");
            var bar = ui.AddComponent<HealthBar>();
            bar.healthPipRoot = B.UI("Pips", ui.transform).transform;
            // The pip is a separate root object with no parent, kept as the prefab the bar copies
            // under its Pips root.
            var pip = B.UI("HealthPip");
            pip.AddComponent<Image>().sprite = B.Sprite("health_pip");
            bar.healthPipPrefab = pip.AddComponent<HealthPip>();
            return bar;
        }

        static HintBar HintBarPrefab()
        {
            var ui = B.UI("HintBar");
            var bar = ui.AddComponent<HintBar>();
            bar.anim = ui.AddComponent<Animator>();
            ui.AddComponent<Image>().sprite = B.Sprite("hint_background");
            // The prompt sits left of centre and the text right of it.
            var prompt = B.AddUI<ButtonPrompt>("ButtonPrompt", ui.transform, new Vector2(-60f, 0f));
            prompt.keyboardKey = B.UI("KeyboardKey", prompt.transform);
            prompt.keyboardKey.AddComponent<Image>().sprite = B.Sprite("key");
            prompt.controllerButton = B.UI("ControllerButton", prompt.transform);
            prompt.controllerButton.AddComponent<Image>().sprite = B.Sprite("pad_button");
            // Starts as the keyboard key, with the controller button hidden.
            prompt.controllerButton.SetActive(false);
            prompt.text = B.AddUI<TextMeshProUGUI>("Text", prompt.transform);
            bar.buttonPrompt = prompt;
            bar.text = B.AddUI<TextMeshProUGUI>("Text", ui.transform, new Vector2(40f, 0f));
            return bar;
        }

        // ---------------------------------------------------------------- effects

        static GameObject ImpactLinePrefab(string name, float length)
        {
            var go = B.Obj(name);
            // The 0.1 X scale makes the line thin; the Y scale is the given length.
            Mesh("Line", go.transform, "m_impactline").transform.localScale = new Vector3(0.1f, length, 1f);
            go.AddComponent<ImpactLine>();
            return go;
        }

        static GameObject CellPrefab(string name, string material, bool fire)
        {
            var go = B.Obj(name).Layer(fire ? "Fire" : "Default");
            Mesh("Tile", go.transform, material).transform.localScale = Vector3.one * CellManager.cellSize;
            if (fire)
            {
                // Plants look for fire already burning at a point on the "Fire" layer.
                B.Box(go, Vector2.one * CellManager.cellSize, true);
                // Flames loop for as long as the cell exists.
                PS("Flames", go.transform, true);
            }
            return go;
        }

        /// <summary>One pooled effect per PFXType; trails and floating rings loop until stopped.</summary>
        static List<ParticleManager.PFXPrefab> ParticleEffects()
        {
            var list = new List<ParticleManager.PFXPrefab>();
            foreach (PFXType type in Enum.GetValues(typeof(PFXType)))
            {
                if (type == PFXType.None) continue;
                // Only the three disc effects loop. Every other PFXType is a one-shot with a 0.8 s
                // lifetime.
                bool loop = type == PFXType.DiscTrail || type == PFXType.DiscFloatingOnClouds || type == PFXType.DiscFloatingOnWater;
                // The prefab is named after the type, for example DiscTrail gives "DiscTrailPFX".
                list.Add(new ParticleManager.PFXPrefab { type = type, prefab = PS(type + "PFX", null, loop, 0.8f) });
            }
            return list;
        }

        /// <summary>The scene's boundary line (a loop of the level box's corners) and its glow.</summary>
        static LevelBoundaryLine BoundaryLine(Transform root)
        {
            var go = B.Obj("LevelBoundaryLine", root);
            var line = B.Renderer<LineRenderer>(go, "m_boundaryline");
            // Both ends of the line are white at 0.6 alpha. No positions are set here.
            line.startColor = line.endColor = new Color(1f, 1f, 1f, 0.6f);
            var boundary = go.AddComponent<LevelBoundaryLine>();
            boundary.line = line;
            // The glow starts hidden and is kept as a Renderer.
            boundary.glow = Mesh("Glow", go.transform, "m_boundaryglow", default, false).GetComponent<Renderer>();
            return boundary;
        }
    }
}
