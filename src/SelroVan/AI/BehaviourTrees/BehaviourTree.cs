/*
 * Builds AI turn decisions from a tree of nodes that each return success or failure.
 * BehaviourTree.Traverse creates a fresh TraverseContext for the unit, runs the root once and
 * returns whatever operation a node stored in traverseResult, or null. Selector, Sequence,
 * Inverter and RandomSelector nodes decide which children run. Leaf nodes read or write the
 * context: GetAttackCardsNode collects usable weapon cards into data for AttackRandomUnitNode, the
 * store nodes write int variables that ComporatorNode compares, and SkipTurnNode ends with no
 * operation.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.GameOperations;
using System;
using SelroVan.Areas;

namespace SelroVan.AI.BehaviourTrees
{
	public abstract class AbstractNode
	{
		/// <summary>
		/// Leaves keep this empty list; composite nodes replace it with the list reference passed
		/// to the constructor.
		/// </summary>
		protected List<AbstractNode> _children = new List<AbstractNode>();

		public AbstractNode()
		{
			
		}

		public AbstractNode(List<AbstractNode> children)
		{
			_children = children;
		}

		public abstract bool update(BehaviourTree.TraverseContext context);
	}

	public class AttackRandomUnitNode : AbstractNode
	{
		public AttackRandomUnitNode()
		{

		}

		public override bool update(BehaviourTree.TraverseContext context)
		{
			// Needs GetAttackCardsNode, or another writer of AttackCards, to have succeeded
			// earlier in the same traversal.
			if (!context.data.ContainsKey(ContextAccessor.AttackCards))
			{
				return false;
			}
			var attackCards = context.data[ContextAccessor.AttackCards] as Dictionary<int, CardData>;
			if (attackCards == null)
			{
				return false;
			}
			// Cards are tried in dictionary enumeration order and the first card with a target
			// wins; its key becomes cardIndex in the request.
			foreach (var keyValuePair in attackCards)
			{
				var target = _attackRandomUnit(keyValuePair.Value, context);
				if (target != null)
				{
					var qte = -1;

					// Without rage qte stays -1; with it, it is a multiple of 25 from
					// GameUtils.RandomRange(1, 4), so 3 gives 75.
					if (context.unit.CanUseRage())
					{
						qte = GameUtils.RandomRange(1, 4)*25;
					}
					context.traverseResult = new UseCardRequest()
					{
						action = 2,
						cardIndex = keyValuePair.Key,
						targetCellI = target.GetCell().i,
						targetCellJ = target.GetCell().j,
						qtePercent = qte
					};

					return true;
				}
			}
			
			return false;
		}

		private ServerUnit _attackRandomUnit(CardData card, BehaviourTree.TraverseContext context)
		{
			var map = context.unit.GetLevelData().map;
			var area = AreaFactory.Create(card.areaType);
			var unitCell = context.unit.GetCell();
			var direction = context.unit.direction;
			int range = card.range;

			// The card's area is laid out from each front cell in turn, facing the unit's
			// direction, and the first matching unit ends the whole search.
			foreach (var cell in context.unit.GetFrontCells(unitCell))
			{
				area.Init(cell.i, cell.j, direction, range);
				area.PrepareForIterate();
				int i, j;

				while (area.GetNextCell(out i, out j))
				{
					var cellData = map.GetCellData(i, j);
					// Area cells off the map give null and are skipped.
					if (cellData == null)
					{
						continue;
					}

					var currUnit = cellData.occupant;

					if (currUnit != null && currUnit != context.unit && currUnit.IsTargetable() && !currUnit.IsDead() && currUnit.CanInteractWithAI())
					{
						// Line of fire is traced from the unit's own cell, not the front cell,
						// using map.IsShootable.
						if (!BulletTracer.Trace(unitCell.i, unitCell.j, cellData.i, cellData.j, map.IsShootable))
						{
							continue;
						}

						// Same-team units pass the checks above but are not returned, so the
						// search goes on past them.
						if (currUnit.team != context.unit.team)
						{
							return currUnit;
						}
					}
				}
			}
			return null;
		}
	}

	public class ComporatorNode : AbstractNode
	{
		public string leftVar;
		public string rightVar;

		public ComporatorNode()
		{
			
		}

		public override bool update(BehaviourTree.TraverseContext context)
		{
			// Fails when either variable was never stored; otherwise succeeds only when left is
			// strictly less than right, so 3 and 5 succeed while 5 and 5 fail.
			if(!context.intVariables.ContainsKey(leftVar) || !context.intVariables.ContainsKey(rightVar))
			{
				return false;
			}

			var left = context.intVariables[leftVar];
			var right = context.intVariables[rightVar];

			return left < right;
		}
	}

	public class GetAttackCardsNode : AbstractNode
	{
		public GetAttackCardsNode()
		{

		}

		public override bool update(BehaviourTree.TraverseContext context)
		{
			var attackCards = new Dictionary<int, CardData>();
			// index advances for every hand card, used or not, so each key is the card's position
			// in the hand.
			int index = 0;
			context.unit.GetHand().ForEach(card =>
                {
                    if (card.IsUse() && card.IsWeapon())
                    {
                        attackCards[index] = card;
                    }
                    index++;
                });

			index = 6; // Init EquipmentData : 6 cell is for WEAPON EquipmentData
			Array.ForEach(context.unit.GetEquipment(), slot =>
				{
					if (slot.HasCard() && slot.HasAmmo() && slot.card.IsActiveEquip() && slot.card.IsWeapon())
					{
						attackCards[index] = slot.card;
					}
					index++;
				});

			// With no usable weapon the node fails and leaves data unchanged.
			if (attackCards.Count > 0)
			{
				context.data[ContextAccessor.AttackCards] = attackCards;
				return true;
			}
			return false;
		}
	}

	public class SkipTurnNode : AbstractNode
	{
		public SkipTurnNode()
		{

		}

		public override bool update(BehaviourTree.TraverseContext context)
		{
			// A null result makes Traverse return null, meaning no operation this turn.
			context.traverseResult = null;
			return true;
		}
	}

	public class StoreVarialbe : AbstractNode
	{
		public string varName;
		public int varValue;

		public StoreVarialbe()
		{
			
		}

		public override bool update(BehaviourTree.TraverseContext context)
		{
			// Overwrites any earlier value stored under the same name.
			context.intVariables[varName] = varValue;
			return true;
		}
	}

	public class StoreEffortVariable : AbstractNode
	{
		public StoreEffortVariable()
		{

		}

		public override bool update(BehaviourTree.TraverseContext context)
		{
			// Stored under "effort", a name ComporatorNode can use as leftVar or rightVar.
			context.intVariables["effort"] = context.unit.GetEffort();
			return true;
		}
	}

	public class BehaviourTree
	{
		public class TraverseContext
		{
			public ServerUnit unit;

			public Dictionary<ContextAccessor, object> data = new Dictionary<ContextAccessor, object>();

			public Dictionary<string, int> intVariables = new Dictionary<string, int>();

			private AbstractGameOperation _traverseResult;

			public AbstractGameOperation traverseResult
			{
				get
				{
					return _traverseResult;
				}
				// A second set still replaces the first value and only logs an error, even when
				// the new value is null.
				set
				{
					if (_traverseResult != null)
					{
						Debug.LogError("You trying set result second time!");
					}
					_traverseResult = value;
				}
			}
		}

		private AbstractNode _root;

		public BehaviourTree(AbstractNode root)
		{
			_root = root;
		}

		public AbstractGameOperation Traverse(ServerUnit unit)
		{
			// A new context per call means data and variables never carry over between units or
			// turns.
			var context = new TraverseContext()
			{
				unit = unit
			};
			_root.update(context);
			return context.traverseResult;
		}
	}

	public class RandomSelectorNode : AbstractNode
	{
		private List<int> _propabilities;

		public RandomSelectorNode(List<AbstractNode> children, List<int> propabilities) : base(children)
		{
			_propabilities = propabilities;
		}

		/// <summary>
		/// Weighted random order: each child index is placed in chances as many times as its
		/// weight, the array is shuffled, and children are tried in order of first appearance until
		/// one succeeds. With weights [1, 2], chances starts as [0, 1, 1], so child 1 is more
		/// likely to go first. A child with weight 0 never runs, and the weights must not outnumber
		/// the children.
		/// </summary>
		public override bool update(BehaviourTree.TraverseContext context)
		{
			int totalPropabilities = 0;
			foreach (var t in _propabilities)
			{
				totalPropabilities += t;
			}

			var chances = new int[totalPropabilities];
			var visited = new bool[_children.Count];

			int z = 0;
			for (var i = 0; i < _propabilities.Count; i++)
			{
				for (int j = 0; j < _propabilities[i]; j++)
				{
					chances[z++] = i;
				}
			}

			for (var i = 0; i < chances.Length; i++)
			{
				// Each position swaps with one chosen by GameUtils.Random(i + 1), shuffling in
				// place.
				var index = GameUtils.Random(i + 1);
				int temp = chances[i];
				chances[i] = chances[index];
				chances[index] = temp;
			}

			for (int i = 0; i < chances.Length; i++)
			{
				if (visited[chances[i]])
				{
					continue;
				}
				if (_children[chances[i]].update(context))
				{
					return true;
				}
				// A failed child is marked so its other copies in chances are skipped.
				visited[chances[i]] = true;
			}
			return false;
		}
	}
	public class SelectorNode : AbstractNode
	{
		public SelectorNode(List<AbstractNode> children) : base(children)
		{
		}

		public override bool update(BehaviourTree.TraverseContext context)
		{
			foreach (var node in _children)
			{
				if (node.update(context))
				{
					return true;
				}
			}
			return false;
		}
	}

	public class SequenceNode : AbstractNode
	{
		public SequenceNode(List<AbstractNode> children) : base(children)
		{
		}

		public override bool update(BehaviourTree.TraverseContext context)
		{
			foreach (var node in _children)
			{
				if (!node.update(context))
				{
					return false;
				}
			}
			return true;
		}
	}

	public class InverterNode : AbstractNode
	{
		public InverterNode(List<AbstractNode> children) : base(children)
		{
		}

		public override bool update(BehaviourTree.TraverseContext context)
		{
			// Only the first child is used, so an inverter needs at least one.
			return !_children[0].update(context);
		}
	}
}
