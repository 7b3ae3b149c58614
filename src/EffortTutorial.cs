/*
 * Decides, once each time the base start condition turns true, whether the current unit can attack
 * its lowest-effort enemy with a weapon from its hand. If so, it hands that weapon's hand index to
 * every ChooseCardTutorial in this tutorial's sequence. The work happens in NeedStartTutorial and
 * OnPrepare; NeedEndTutorial always reports done.
 */
using SelroVan;
using SelroVan.GameData;

public class EffortTutorial : AbstractTutorial
{
    private ServerUnit _unitForAttack;
    private CardData _cardForAttack;

    /// <summary>
    /// Set again whenever the base condition is false and cleared by the first check after it turns
    /// true, so the search runs once per such stretch rather than every frame.
    /// </summary>
    private bool _needRecheckStartTutorialCondition = true;


    protected override bool NeedStartTutorial() 
    {
        if (!base.NeedStartTutorial())
        {
            _needRecheckStartTutorialCondition = true;
            return false;
        }

        return CanAttackAndSkipTurn();
    }

    protected override void OnPrepare()
    {
        // With no sequence there is no card-choosing step to configure, so the tutorial ends at
        // once.
        var sequence = _owner.GetTutorialSequence(this);
        if (sequence == null)
        {
            End();
            return;
        }
        foreach (AbstractTutorial tr in sequence.tutorials)
        {
            if (tr.GetType() == typeof(ChooseCardTutorial))
            {
                var unit = SingletonOneScene<GameLogic>.Instance().GetCurrentUnit();
                var ctr = (ChooseCardTutorial) tr;
                // Tells the card-choosing step which hand slot holds the weapon picked by
                // CanAttackAndSkipTurn.
                ctr.cardIndex = unit.GetHand().IndexOf(_cardForAttack);
            }
        }
    }

    protected override void OnProcess()
    {
        
    }

    protected override bool NeedEndTutorial()
    {
        return true;
    }

    protected override void OnEnd()
    {
        
    }


    private bool CanAttackAndSkipTurn()
    {
        if (!_needRecheckStartTutorialCondition)
        {
            return false;
        }
        _needRecheckStartTutorialCondition = false;

        var unit = SingletonOneScene<GameLogic>.Instance().GetCurrentUnit();
        if (unit == null)
        {
            return false;
        }

        ServerUnit serverUnit = unit.GetServerUnit();
        // Not offered once the unit has used any cards.
        if (serverUnit.HasUsedCards())
        {
            return false;
        }

        LevelData levelData = serverUnit.GetLevelData();

        ServerUnit foeWithMinEffort = null;

        // Keeps the enemy with the lowest effort among foes on another team that can move and are
        // aggroed; on a tie, the first one found stays.
        foreach (ServerUnit foe in levelData.units)
        {
            if (foe.team == serverUnit.team || !foe.IsMovable() || !levelData.IsUnitAggred(foe))
            {
                continue;
            }

            if (foeWithMinEffort == null || foe.GetEffort() < foeWithMinEffort.GetEffort())
            {
                foeWithMinEffort = foe;
            }
        }

        if (foeWithMinEffort == null)
        {
            return false;
        }

        int effort = foeWithMinEffort.GetEffort();

        var weapons = new System.Collections.Generic.List<CardData>();
        foreach (CardData card in serverUnit.GetHand())
        {
            // Keeps usable weapons whose effort is strictly below that foe's. For example, with a
            // lowest foe effort of 3, a weapon with effort 2 qualifies and one with effort 3 does
            // not; duplicates are skipped.
            if (!card.IsWeapon() || !card.IsUse() || card.effort >= effort || weapons.Contains(card))
            {
                continue;
            }

            weapons.Add(card);
        }

        if (weapons.Count == 0)
        {
            return false;
        }

        CardData weapon;
        ServerUnit target;

        CanAttackSomeone(weapons, true, out weapon, out target);

        _unitForAttack = target;
        _cardForAttack = weapon;

        // Starts only when both a weapon and a target came back from CanAttackSomeone.
        return _unitForAttack != null && _cardForAttack != null;
    }
}
