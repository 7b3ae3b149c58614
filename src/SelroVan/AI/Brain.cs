/*
 * Chooses and runs the AI behaviour for one unit at a time. SetUnit must come first: it picks a
 * behaviour from two prebuilt tables and hands the unit to it. Think then asks that behaviour for
 * the next operation and returns it. Once the behaviour returns null, the unit is cleared, and
 * later Think calls return null until SetUnit is called again.
 */
using System;
using SelroVan.GameData;
using SelroVan.GameOperations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelroVan.AI.New;

namespace SelroVan.AI
{
	public class Brain
	{
		public enum BehaviorType
		{
			Standing,
			Agressive,
			Defensive,
			None
		};

		public enum AgressiveBehaviorType
		{
			Normal,
			RunePriestObelisk,
			DarkApostle,
			None
		};

		public const int MAX_AI_DIFFICULTY = 100;

		public readonly LevelData level;
		/// <summary>
		/// One instance per behaviour kind is reused for every unit; the None values have no entry,
		/// so looking one up throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<BehaviorType, AbstractBehavior> _behaviors;
		private readonly Dictionary<AgressiveBehaviorType, AbstractBehavior> _agressiveBehaviors;

		private AbstractBehavior _behavior;

		public Brain(LevelData level)
		{
			_behaviors = new Dictionary<BehaviorType, AbstractBehavior>();
			_behaviors[BehaviorType.Standing] = new StandingBehavior();
			_behaviors[BehaviorType.Agressive] = new AgressiveBehavior();
			_behaviors[BehaviorType.Defensive] = new AgressiveBehavior();

			_agressiveBehaviors = new Dictionary<AgressiveBehaviorType, AbstractBehavior>();
			_agressiveBehaviors[AgressiveBehaviorType.Normal] = new AgressiveBehavior();
			_agressiveBehaviors[AgressiveBehaviorType.RunePriestObelisk] = new RunePriestObeliskBehavior();
			_agressiveBehaviors[AgressiveBehaviorType.DarkApostle] = new DarkApostleBehavior();

			this.level = level;
		}

		public ServerUnit unit { get; private set; }

		public IEnumerable<ServerUnit> GetEnemies()
		{
			// Where is lazy, so the filter uses whichever unit is current when the result is
			// enumerated, and unit must be set by then.
			return level.units.Where(u => u.CanInteractWithAI() && u.team != unit.team);
		}

		public void SetUnit(ServerUnit unit)
		{
			_behavior = _behaviors[unit.aiBehavior];
			// An aggroed unit, or any unit whose aiBehavior is not Standing, gets the entry chosen
			// by aiAgressiveBehavior, replacing the first choice.
			if (level.IsUnitAggred(unit) || unit.aiBehavior != BehaviorType.Standing)
			{
				_behavior = _agressiveBehaviors[unit.aiAgressiveBehavior];
			}
			Log.Debug("Unit: " + unit.id + ", behavior=" + _behavior.GetType());

			this.unit = unit;
			_behavior.SetUnit(this.unit);
		}

		internal AbstractGameOperation Think(bool useBehaviourTrees)
		{
			if (unit == null)
			{
				return null;
			}
			
			var op = _behavior.Think();

			// Null from the behaviour is a passed turn, so both Brain and the behaviour drop the
			// unit.
			if (op == null)
			{
				Log.Debug("Bot passed turn, actionsLeft=" + unit.GetActionsCount());
				unit = null;
				_behavior.SetUnit(null);
				return null;
			}

			if (op.GetType() == typeof (UseCardRequest))
			{
				Log.Debug("Bot acts: " + op.GetType().Name + ", actionsLeft=" + unit.GetActionsCount() + ", actionType=" + ((UseCardRequest)op).action);
			}
			else
			{
				Log.Debug("Bot acts: " + op.GetType().Name + ", actionsLeft=" + unit.GetActionsCount());
			}
			return op;
		}

		private class Action
		{
			public readonly AbstractGameOperation operation;
			public readonly int weight;

			public Action(int weight, AbstractGameOperation operation)
			{
				this.operation = operation;
				this.weight = weight;
			}
		}
	}
}
