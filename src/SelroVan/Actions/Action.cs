/*
 * Base for card actions. SetData binds the user, card, target and data type. Use then calculates a
 * parameter array, marks the target as changing, applies the effect and ends the change. The first
 * four array slots hold the user id, the card id and the target cell's i and j, with -1 when a
 * value is absent. Subclasses append their own slots from Param.MaxParam onward.
 * SetDataFromParameters rebuilds the references from that array alone, so the array must be filled
 * first.
 */
using System;
using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.Actions
{
	[SendableClass]
	public abstract class Action
	{
		public enum DataType
		{
			Normal,
			Additional,
			Trigger
		}
		/// <summary>
		/// Base slots of _parameters; subclasses number their extra slots from MaxParam onward.
		/// </summary>
		protected enum Param
		{
			UserId,
			CardId,
			TargetCellI,
			TargetCellJ,
			MaxParam
		}
		
		[Data(code=0)]
		public CardData.ActionType actionType;
		protected CardData _card;
		protected CardActionMutableData _cardMutableData;
		protected ServerUnit _user;
		protected CellData _target;
		[Data(code=1)]
		protected int[] _parameters;
		protected LevelData _level;
		[Data(code=2)]
		protected bool _paramsCalculated;
		[Data(code=3)]
		protected DataType _dataType;
		
		/// <summary>
		/// Per-action numbers taken from the card and chosen by data type in
		/// GrabParametersFromCard.
		/// </summary>
		private int[] _cardActionParameters;
		
		public void SetData(ServerUnit user, CardData card, DataType dataType, CellData target, int qtePercent = -1)
		{
			_card = card;
			_user = user;
			_target = target;
			_qtePercent = qtePercent;
			_dataType = dataType;
			
			// Clearing the array and the flag forces a fresh Calculate after rebinding.
			_parameters = null;
			_paramsCalculated = false;
			
			GrabParametersFromCard();
			
			OnSetData();
		}
		
		public virtual bool TargetWillDie()
		{
			return false;
		}
		
		public virtual bool IsDealAtLeastOneDamage()
		{
			return false;
		}
		
		public int GetEffectId()
		{
			if (_card == null)
			{
				return -1;
			}
			return IsAdditionalAction() ? _card.additionalActionVisualEffect : IsTriggerAction() ? _card.triggerActionVisualEffect : _card.actionVisualEffect;
		}
		
		public void SetDataFromParameters (LevelData level)
		{
			
			if (_parameters == null) {
				Log.Error("Params not calculated!");
				return;
			}
			int userId = _parameters[(int)Param.UserId];
			_user = level.FindUnit(userId);

			int cardId = _parameters[(int)Param.CardId];
			_card = cardId != -1 ? CardsDB.Get(cardId) : null;
			
			_target = level.map.GetCellData(_parameters[(int)Param.TargetCellI], _parameters[(int)Param.TargetCellJ]);
			
			GrabParametersFromCard();
		}
		
		public void SetCardActionMutableData(CardActionMutableData mutableData)
		{
			// Trigger actions ignore mutable data unless they are ModifyParam actions.
			if (IsTriggerAction() && !IsChangeMutableData())
            {
                return;
            }
            _cardMutableData = mutableData;
		}
		
		public CardActionMutableData GetCardMutableData()
		{
			return _cardMutableData;
		}
		
		public bool IsChangeMutableData()
		{
			return actionType == CardData.ActionType.ModifyParam;
		}
		
		public void SetCardActionParameters(int[] cardActionParameters)
		{
			_cardActionParameters = cardActionParameters;
		}
		
		/// <summary>
		/// Power scales values in subclasses that use it, such as action points; values below 1 are
		/// rejected.
		/// </summary>
		public void SetPower(int power)
		{
			if (power < 1)
			{
				throw new ArgumentException("Power should be >= 1");
			}
			
			_power = power;
		}

		/// <summary>
		/// _level is set before Calculate so that OnCalculate can look up the target unit.
		/// </summary>
		public void Use(LevelData level)
		{
			_level = level;
			Calculate();
			StartUse();
			OnUse();
			EndUse();
		}
		
		public int GetParameterIndexForStatusPower()
		{
			return GetParameterIndexForModifyByStatusPower();
		}
		
		public bool NeedSend()
		{
			return !IsChangeMutableData ();
		}
		
		protected abstract void OnSetData();
		
		protected abstract void OnCalculate();
		
		protected abstract void OnUse();
		
		protected abstract int GetMaxParameter();
		
		protected abstract int GetParameterIndexForModifyByStatusPower();
		
		protected int _qtePercent = -1;
		protected int _power = 1;
		
		protected void Calculate()
		{
			// Values are kept once computed, so random rolls in OnCalculate are not redone.
			if (_paramsCalculated)
			{
				return;
			}
			_parameters = new int[GetMaxParameter()];
			_parameters[(int)Param.UserId] = _user != null ? _user.id : -1;
			_parameters[(int)Param.CardId] = (_card != null ? _card.id : -1);
			_parameters[(int)Param.TargetCellI] = (_target != null ? _target.i : -1);
			_parameters[(int)Param.TargetCellJ] = (_target != null ? _target.j : -1);
			
			
			OnCalculate();
			_paramsCalculated = true;
		}
		
		protected bool HasQtePercent()
		{
			return (_qtePercent != -1 && !IsAdditionalAction());
		}
		
		/// <summary>
		/// Additional and trigger actions never miss. Immovable targets and actions with a QTE
		/// percent are never missed either. Otherwise a roll above accuracy misses, for example
		/// accuracy 80 with a roll of 85.
		/// </summary>
		protected bool MissHit (ServerUnit target)
		{
			if (IsAdditionalAction() || IsTriggerAction()) {
				return false;
			}
			if (!target.IsMovable()) {
				return false;
			}
			if (HasQtePercent())
			{
				return false;
			}
			int needMax = GameUtils.Random(100);
			int accuracy = GetAccuracy();
			return needMax > accuracy;
		}
		
		protected int GetAccuracy()
		{
			if (_card == null) {
				return 0;
			}
			return (_cardMutableData != null ? _cardMutableData.accuracy : _card.accuracy);
		}
		
		/// <summary>
		/// Mutable data overrides the card's values, except for ModifyParam actions, which always
		/// read the card. Without card parameters, every index reads 0.
		/// </summary>
		protected int GetParameter(int index)
		{
			if (_cardActionParameters == null) {
				return 0;
			}
			if (IsChangeMutableData() || _cardMutableData == null) {
				return _cardActionParameters[index];
			}
			return _cardMutableData.parameters[index];
		}
		
		protected bool IsAdditionalAction()
		{
			return _dataType == DataType.Additional;
		}
		
		protected bool IsTriggerAction()
		{
			return _dataType == DataType.Trigger;
		}
		
		protected void PlayEffectOn (ServerUnit unit)
		{
			if (unit == null || _level == null || GetEffectId () == -1) {
				return;
			}
			_level.SendGameEvent (new PlayActionEffectOnUnitEvent (unit, this));
		}
		
		private void GrabParametersFromCard()
		{
			if (_card != null)
			{
				// The trigger data type overrides this pick with the trigger parameters.
				_cardActionParameters = (IsAdditionalAction() ? _card.additionalActionParameters : _card.actionParameters);
				if (IsTriggerAction()) {
					_cardActionParameters = _card.triggerActionParameters;
				}
			}
		}
		
		private void StartUse()
		{
			if (_target == null || _level == null) {
				return;
			}
			ServerUnit target = _level.FindUnit(_target);
			if (target != null) {
				target.StartChangeFromAction ();
			}
		}
		
		private void EndUse()
		{
			if (_target == null || _level == null) {
				return;
			}
			ServerUnit target = _level.FindUnit(_target);
			if (target != null) {
				target.EndChangeFromAction ();
			}
		}
	}
}
