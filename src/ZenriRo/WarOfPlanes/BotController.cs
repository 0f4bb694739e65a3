/*
 * Drives a bot's warplane with coroutines, but only on the master client: Start runs the AI if
 * this client is master, otherwise it waits for a master change that makes it master. A behavior
 * coroutine, fighter or bomber according to the config, issues movement and fire actions and
 * yields on them to wait for each to finish. Each of the three slots (behavior, movement, fire)
 * holds at most one running coroutine, and starting a new one stops the previous one in that slot.
 * The current target's destroyed event restarts the whole AI, and the bot plane's own destruction
 * stops it.
 */
using ZenriRo.UnityExtentions;
using ZenriRo.WarOfPlanes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
	public class BotController : MonoBehaviour
	{
		private Transform _transform;
		private WarPlane _warPlane;
		
		/// <summary>
		/// Null until SetParameters is called; StartAI does nothing without it.
		/// </summary>
		private BotCfg _cfg;

		private StopableCoroutine _currentAIBehavior;
		private StopableCoroutine _currentAIMovementAction;
		private StopableCoroutine _currentAIFireAction;

		private WarPlane _targetPlane;
		private Destructible _targetLandObject;


		private void Awake()
		{
			_transform = transform;
			_warPlane = GetComponent<WarPlane>();
			_warPlane.destructible.destroyedEvent += OnBotPlaneDestroyed;
		}

		private void OnDestroy()
		{
			Env.gameNet.onNewMasterPlayer -= OnMasterPlayerChanged;
			_warPlane.destructible.destroyedEvent -= OnBotPlaneDestroyed;
			StopCurrentAIBehavior();
		}

		private void Start()
		{
			if (Env.gameNet.isMaster)
			{
				RestartAI();
			}
			else
			{
				Env.gameNet.onNewMasterPlayer += OnMasterPlayerChanged;
			}
		}

		/// <summary>
		/// The handler stays subscribed, so every later master change that leaves this client as
		/// master restarts the AI from scratch.
		/// </summary>
		private void OnMasterPlayerChanged(PhotonPlayer masterPlayer)
		{
			if (Env.gameNet.isMaster)
			{
				RestartAI();
			}
		}

		/// <summary>
		/// Stops any running AI but does not start it again; the new config takes effect on the
		/// next RestartAI, which Start calls on the master.
		/// </summary>
		public void SetParameters(BotCfg cfg)
		{
			StopAI();
			_cfg = cfg;
		}

		public void RestartAI()
		{
			StopAI();
			StartAI();
		}

		private void StopAI()
		{
			StopCurrentAIBehavior();
		}

		private void StartAI()
		{
			if (_cfg != null)
			{
				switch (_cfg.behavior)
				{
					case BotCfg.BotBehavior.Fighter: StartAIBehavior(FighterBehavior()); break;
					case BotCfg.BotBehavior.Bomber: StartAIBehavior(BomberBehavior()); break;
				}
			}
		}

		#region AIComands

		#region Coroutines's Control

		private StopableCoroutine StartStopableCoroutine(IEnumerator coroutine)
		{
			StopableCoroutine stopableCoroutine;
			StartStopableCoroutine(coroutine, out stopableCoroutine);
			return stopableCoroutine;
		}

		/// <summary>
		/// The wrapper, not the raw enumerator, is handed to StartCoroutine and kept through the
		/// out parameter so the slot can stop it later; the returned Coroutine lets a behavior
		/// yield until the action ends.
		/// </summary>
		private Coroutine StartStopableCoroutine(IEnumerator coroutine, out StopableCoroutine stopableCoroutine)
		{
			stopableCoroutine = new StopableCoroutine(coroutine);
			return StartCoroutine(stopableCoroutine);
		}


		/// <summary>
		/// A null action still stops the current one and returns null, which a behavior yielding on
		/// it treats as a one-frame wait.
		/// </summary>
		private Coroutine StartAIMovementAction(IEnumerator actionCoroutine)
		{
			StopCurrentAIMovementAction();
			if (actionCoroutine != null)
			{
				return StartStopableCoroutine(actionCoroutine, out _currentAIMovementAction);
			}
			return null;
		}

		private void StopCurrentAIMovementAction()
		{
			if (_currentAIMovementAction != null)
			{
				_currentAIMovementAction.Stop();
			}
			_currentAIMovementAction = null;
		}

		private Coroutine StartAIFireAction(IEnumerator actionCoroutine)
		{
			StopCurrentAIFireAction();
			if (actionCoroutine != null)
			{
				return StartStopableCoroutine(actionCoroutine, out _currentAIFireAction);
			}
			return null;
		}

		/// <summary>
		/// Stopping a fire coroutine during its wait would skip its own StopFire, so both gun and
		/// bomb fire are stopped here whenever a fire action was running.
		/// </summary>
		private void StopCurrentAIFireAction()
		{
			if (_currentAIFireAction != null)
			{
				_currentAIFireAction.Stop();
				_warPlane.weaponController.StopFire(WeaponSlot.Gun);
				_warPlane.weaponController.StopFire(WeaponSlot.Bomb);
			}
			_currentAIFireAction = null;
		}

		private StopableCoroutine StartAIBehavior(IEnumerator behaviorCoroutine)
		{
			StopCurrentAIBehavior();
			if (behaviorCoroutine != null)
			{
				_currentAIBehavior = StartStopableCoroutine(behaviorCoroutine);
			}
			return _currentAIBehavior;
		}

		/// <summary>
		/// Target subscriptions and both action slots are cleared before the behavior itself, so no
		/// target event or action outlives the behavior that started it.
		/// </summary>
		private void StopCurrentAIBehavior()
		{
			ClearTargets();
			StopCurrentAIMovementAction();
			StopCurrentAIFireAction();

			if (_currentAIBehavior != null)
			{
				_currentAIBehavior.Stop();
			}
			_currentAIBehavior = null;
		}

		private void ClearTargets()
		{
			if (_targetPlane != null)
			{
				_targetPlane.destructible.destroyedEvent -= OnTargetPlaneDestroyed;
			}
			if (_targetLandObject != null)
			{
				_targetLandObject.destroyedEvent -= OnTargetLandObjectDestroyed;
			}
		}

		#endregion

		#region Gets

		private List<WarPlane> GetAliveEnemyWarplanes()
		{
			var enemyWPs = new List<WarPlane>();
			// The cast requires a team game mode; any other active mode throws
			// InvalidCastException.
			var enemyTeam = ((ITeamGameMode)Env.game.activeGameMode).GetEnemyTeam(_warPlane.owner.team.teamName);
			foreach (var enemyPlayer in enemyTeam.players)
			{
				if (enemyPlayer.warPlane != null && !enemyPlayer.warPlane.destructible.isDestructed)
				{
					enemyWPs.Add(enemyPlayer.warPlane);
				}
			}
			return enemyWPs;
		}

		private WarPlane GetRandomEnemyPlane()
		{
			var aliveEnemyWPs = GetAliveEnemyWarplanes();
			if (aliveEnemyWPs.Count > 0)
			{
				return aliveEnemyWPs[UnityEngine.Random.Range(0, aliveEnemyWPs.Count)];
			}
			return null;
		}

		private WarPlane GetNearestEnemyPlane()
		{
			var aliveEnemyWPs = GetAliveEnemyWarplanes();
			// Squared distances are compared, so enemies more than about 3162 units away (the
			// square root of 1e7) are never chosen, and null is returned.
			var minDist = 1e7f;
			WarPlane nearestWP = null;

			foreach (var wp in aliveEnemyWPs)
			{
				var dist = (_transform.position - wp.transform.position).sqrMagnitude;
				if (dist < minDist)
				{
					nearestWP = wp;
					minDist = dist;
				}
			}

			return nearestWP;
		}

		private Destructible GetNearestLandTarget()
		{
			if (BombingSetup.instance == null)
			{
				return null;
			}
			// The same squared cutoff applies here: land targets beyond about 1000 units are
			// ignored.
			var minDist = 999999f;
			Destructible nearestLandTarget = null;

			// Indexed by the owner's team name as an integer: 0 gives None, 1 gives Team2 and 2
			// gives Team1, so the targets come from the other team.
			TeamNames[] enemiesTeams = new TeamNames[3] { TeamNames.None, TeamNames.Team2, TeamNames.Team1 };
			var validBombingTargets = BombingSetup.instance.GetTeamSetupedDestructibles(enemiesTeams[(int)_warPlane.owner.team.teamName]);
			foreach (var t in validBombingTargets)
			{
				if (!t.isDestructed)
				{
					var dist = (t.transform.position - _transform.position).sqrMagnitude;
					if (dist < minDist)
					{
						nearestLandTarget = t;
						minDist = dist;
					}
				}
			}
			return nearestLandTarget;
		}

		#endregion

		private void OnBotPlaneDestroyed(IDestructible destructible, int destroyerId)
		{
			StopCurrentAIBehavior();
			// StopAllCoroutines also ends any coroutine on this component that the slots do not
			// track.
			StopAllCoroutines();
		}

		private void OnTargetPlaneDestroyed(IDestructible destructible, int destroyerId)
		{
			// The handler removes itself and forgets the target before RestartAI, so the restart's
			// ClearTargets does not touch the destroyed plane.
			destructible.destroyedEvent -= OnTargetPlaneDestroyed;
			_targetPlane = null;
			RestartAI();
		}

		private void OnTargetLandObjectDestroyed(IDestructible destructible, int destroyerId)
		{
			destructible.destroyedEvent -= OnTargetLandObjectDestroyed;
			_targetLandObject = null;
			RestartAI();
		}

		#region Actions
		
		/// <summary>
		/// Re-aims every 0.1 s at the target's current position and ends only once the flight
		/// controller's heading error is within coneAngle; a target that never enters the cone
		/// keeps it running until the slot is stopped.
		/// </summary>
		private IEnumerator AimToTransform(Transform targetTransform, float coneAngle)
		{
			YieldInstruction period = new WaitForSeconds(0.1f);
			for (; ; )
			{
				_warPlane.flightController.targetDirection = targetTransform.position - _transform.position;
				if (Mathf.Abs(_warPlane.flightController.targetDirectionDelta) <= coneAngle)
				{
					break;
				}
				yield return period;
			}
		}

		private IEnumerator AimToPoint(Vector3 point, float coneAngle)
		{
			YieldInstruction period = new WaitForSeconds(0.1f);
			for (; ; )
			{
				_warPlane.flightController.targetDirection = point - _transform.position;
				if (Mathf.Abs(_warPlane.flightController.targetDirectionDelta) <= coneAngle)
				{
					break;
				}
				yield return period;
			}
		}

		private IEnumerator RotateToAngle(float targetAngle)
		{
			_warPlane.flightController.targetDirectionAngle = targetAngle;
			// Waits as long as the turn should take at the configured rotation speed: a delta of
			// 90 with speed 180 waits 0.5 s.
			float rotationTime = _warPlane.flightController.targetDirectionDelta / _warPlane.flightController.parameters.rotationSpeed;
			yield return new WaitForSeconds(rotationTime);
		}

		/// <summary>
		/// Ends once within radius, compared on squared lengths: radius 10 stops at a squared
		/// distance of 100 or less.
		/// </summary>
		private IEnumerator MoveToPoint(Vector3 point, float radius)
		{
			YieldInstruction period = new WaitForSeconds(0.1f);
			float r2 = radius * radius;

			for (; ; )
			{
				var dirV = point - _transform.position;
				_warPlane.flightController.targetDirection = dirV;
				if (dirV.sqrMagnitude <= r2)
				{
					break;
				}
				yield return period;
			}
		}

		private IEnumerator MoveToTransform(Transform targetTransform, float radius)
		{
			YieldInstruction period = new WaitForSeconds(0.1f);
			float r2 = radius * radius;

			for (; ; )
			{
				var dirV = targetTransform.position - _transform.position;
				_warPlane.flightController.targetDirection = dirV;
				if (dirV.sqrMagnitude <= r2)
				{
					break;
				}
				yield return period;
			}
		}

		/// <summary>
		/// Ends at once unless the target is within minRadius. When it is, the plane turns by 30 to
		/// 330 degrees in steps of 30, since integer Range(1, 12) yields 1 to 11. It then holds
		/// that heading for a random time between t and 3t, with t at least 0.5 s.
		/// </summary>
		private IEnumerator RandomMovementIfTooClose(Transform targetTransform, float minRadius)
		{
			var dirV = targetTransform.position - _transform.position;
			if (dirV.sqrMagnitude <= minRadius * minRadius)
			{
				var rndAngle = UnityEngine.Random.Range(1, 12) * 30f;
				var targetAngle = _warPlane.flightController.targetDirectionAngle + rndAngle;
				_warPlane.flightController.targetDirectionAngle = targetAngle;
				var rotationTime = _warPlane.flightController.targetDirectionDelta / _warPlane.flightController.parameters.rotationSpeed;
				var t = Mathf.Max(0.5f, rotationTime);
				yield return new WaitForSeconds(UnityEngine.Random.Range(t, t * 3));
			}
		}

		/// <summary>
		/// Turns by -50 to 50 degrees in steps of 10, since integer Range(-5, 6) gives -5 to 5,
		/// then holds for between t and 3t seconds, with t at least 0.5 s.
		/// </summary>
		private IEnumerator RandomMovement()
		{
			var rndAngle = UnityEngine.Random.Range(-5, 6) * 10f;
			var targetAngle = _warPlane.flightController.targetDirectionAngle + rndAngle;
			_warPlane.flightController.targetDirectionAngle = targetAngle;
			var rotationTime = _warPlane.flightController.targetDirectionDelta / _warPlane.flightController.parameters.rotationSpeed;
			var t = Mathf.Max(0.5f, rotationTime);
			yield return new WaitForSeconds(UnityEngine.Random.Range(t, t * 3));
		}
		
		private IEnumerator OpenGunFire(float fireDuration)
		{
			_warPlane.weaponController.StartFire(WeaponSlot.Gun);
			yield return new WaitForSeconds(fireDuration);
			_warPlane.weaponController.StopFire(WeaponSlot.Gun);
		}

		private IEnumerator OpenBombFire(float fireDuration)
		{
			_warPlane.weaponController.StartFire(WeaponSlot.Bomb);
			yield return new WaitForSeconds(fireDuration);
			_warPlane.weaponController.StopFire(WeaponSlot.Bomb);
		}

		/// <summary>
		/// Flies to a release point above the target and short of it, so that a bomb dropped there
		/// travels forward onto the target while it falls.
		/// </summary>
		private IEnumerator MoveToBombingPoint(Vector3 point, float bombingHeight, float bombingTimeError)
		{
			var g = _warPlane.weaponController.GetWeaponInSlot(WeaponSlot.Bomb).gravity;
			// Without downward pull the fall time cannot be computed, so the action ends at once
			// and the bomber fires from where it is.
			if (g <= 0)
			{
				yield break;
			}
			// Fall time is sqrt(2h/g) plus random error; with height 20 and gravity 10 that is 2
			// s, and at speed 15 the offset is 30, so for a target to the plane's right the
			// release point is 30 units left of it and 20 up.
			var dropT = Mathf.Sqrt(bombingHeight * 2 / g) + UnityEngine.Random.Range(-bombingTimeError, bombingTimeError);
			var vel = _warPlane.flightController.velosity;
			var xOffset = vel * dropT;

			var signedXOffset = -Mathf.Sign((point - _transform.position).x) * xOffset;
			var targetPoint = point + new Vector3(signedXOffset, bombingHeight, 0);
			YieldInstruction period = new WaitForSeconds(0.1f);
			// The loop steers toward the release point until the plane crosses it along x, which
			// flips this sign; it then flies on in its current horizontal direction with a slight
			// climb.
			var signOfStartSpace = Mathf.Sign((targetPoint - _transform.position).x);
			for (; ; )
			{
				var dirV = targetPoint - _transform.position;
				_warPlane.flightController.targetDirection = dirV;

				var signOfSpace = Mathf.Sign((targetPoint - _transform.position).x);
				if (signOfSpace != signOfStartSpace)
				{
					break;
				}
				yield return period;
			}

			_warPlane.flightController.targetDirection = new Vector3(Mathf.Sign(_warPlane.flightController.direction.x), 0.2f, 0);
		}
		#endregion

		#region Behaviors

		/// <summary>
		/// Loops forever: pick the nearest live land target, fly to its release point, then bomb
		/// for the configured duration, waiting for each step; with no target it wanders.
		/// </summary>
		private IEnumerator BomberBehavior()
		{
			yield return StartAIMovementAction(RandomMovement());
			for (; ; )
			{
				var target = GetNearestLandTarget();
				if (target != null)
				{
					// Removes the previous subscription first, so picking the same target again
					// does not attach the handler twice.
					ClearTargets();
					_targetLandObject = target;
					target.destroyedEvent += OnTargetLandObjectDestroyed;
					yield return StartAIMovementAction(MoveToBombingPoint(target.transform.position, _cfg.bombingHeight, _cfg.bombingTimeError));
					yield return StartAIFireAction(OpenBombFire(_cfg.bombingDuration));
				}
				else
				{
					yield return StartAIMovementAction(RandomMovement());
				}
			}
		}

		/// <summary>
		/// Starts on a random enemy, then keeps that target across passes until its destruction
		/// restarts the AI; with no target it polls every 0.3 s for the nearest.
		/// </summary>
		private IEnumerator FighterBehavior()
		{
			yield return StartAIMovementAction(RandomMovement());

			_targetPlane = GetRandomEnemyPlane();
			if(_targetPlane != null)
			{
				_targetPlane.destructible.destroyedEvent += OnTargetPlaneDestroyed;
			}
			
			YieldInstruction newPlaneFindPeriod = new WaitForSeconds(0.3f);

			for (; ; )
			{
				while (_targetPlane == null)
				{
					yield return newPlaneFindPeriod;
					_targetPlane = GetNearestEnemyPlane();
					if (_targetPlane != null)
					{
						_targetPlane.destructible.destroyedEvent += OnTargetPlaneDestroyed;
					}
				}

				yield return StartAIMovementAction(MoveToTransform(_targetPlane.transform, _cfg.startFireRadius));
				yield return StartAIMovementAction(RandomMovementIfTooClose(_targetPlane.transform, _cfg.randomMovementRadius));
				yield return StartAIMovementAction(AimToTransform(_targetPlane.transform, _cfg.startFireCone));
				// Not yielded: firing overlaps the next pass, and the next StartAIFireAction stops
				// it, so a burst lasts minFireTime at most.
				StartAIFireAction(OpenGunFire(_cfg.minFireTime));
			}
		}

		#endregion

		#endregion
	}
}
