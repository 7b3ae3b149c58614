/*
 * Keeps a paged, filtered list of card families for a collection screen. _fullCollection holds
 * every family, and _collection is the filtered and ordered view that the paging methods read
 * from, rebuilt by Sort(true) when the sort type, armor filter or pinned card changes.
 * AddToCollection finds or creates the family for a card id, and the listener hears about
 * collection, page and sort changes. SetItemsPerPage needs a nonzero value before pages hold any
 * items.
 */
using System;
using System.Collections.Generic;
using SelroVan.GameData;
using static SelroVan.GameData.AccountData;

public class CardsCollectionData
{
    public interface IListener
    {
        void OnCollectionChanged();
        void OnPageChanged();
        void OnSortChanged();
    }

    /// <summary>
    /// All keeps every family. The other values keep only families whose initial card passes IsUse,
    /// IsMove or IsEquip.
    /// </summary>
    public enum SortType
    {
        All,
        Use,
        Move,
        Equip
    }

    private int _currentPage;

    private int _itemsPerPage;

    private IListener _listener;

    private SortType _currentSortType;

    private List<CardLevelsContainerData> _fullCollection = new List<CardLevelsContainerData>();

    private List<CardLevelsContainerData> _collection = new List<CardLevelsContainerData>();

    /// <summary>
    /// -1 means no armor filter and no pinned card.
    /// </summary>
    private int _currentArmorSort = -1;
    private int _specialFirstCardId = -1;

    public void SetSpecialFirstCardId(int specialFirstCardId)
    {
        // Rebuilds the filtered view but keeps the current page.
        _specialFirstCardId = specialFirstCardId;
        Sort(true);
        if (_listener != null)
        {
            _listener.OnSortChanged();
        }
        NotifyPageChanged();
    }


    public void SetSortType(SortType type, int armorSort)
    {
        // Nothing happens when neither value changes. Otherwise the page goes back to 0.
        if (_currentSortType == type && _currentArmorSort == armorSort)
        {
            return;
        }
        
        _currentSortType = type;
        _currentArmorSort = armorSort;
        _currentPage = 0;

        Sort(true);
        if (_listener != null)
        {
            _listener.OnSortChanged();
        }
        NotifyPageChanged();
    }

    public void SetListener(IListener listener)
    {
        _listener = listener;

    }

    public void RemoveCardDataListeners()
    {
        _fullCollection.ForEach(o => o.SetListener(null));
    }

    public void Clear()
    {
        _currentPage = 0;
        _currentSortType = SortType.All;
        _currentArmorSort = -1;
        _specialFirstCardId = -1;

        // Each family's data is cleared as well, which drops its listener and counts.
        _fullCollection.ForEach(o => o.Clear());
        _fullCollection.Clear();

        _collection.ForEach(o => o.Clear());
        _collection.Clear();

        NotifyPageChanged();
    }

    public int GetCurrentPageIndex()
    {
        // One-based, for display.
        return _currentPage + 1;
    }

    public int GetPagesCount()
    {
        // Rounds up, so 7 families at 3 per page give 3 pages. A page size of 0 gives 0 pages.
        return _itemsPerPage != 0 ? (int)Math.Ceiling((((float)_collection.Count) / _itemsPerPage)) : 0;
    }

    public void SetItemsPerPage(int itemsPrePage)
    {
        _itemsPerPage = itemsPrePage;
        _currentPage = 0;
    }

    public bool NextPage()
    {
        // From page 1 with 3 per page and 7 items, the next page starts at index 6, which is below
        // 7, so the move is allowed.
        int nextPageFirstItemIndex = (_currentPage + 1) * _itemsPerPage;
        if (nextPageFirstItemIndex >= _collection.Count)
        {
            return false;
        }
        _currentPage++;

        NotifyPageChanged();

        return true;
    }

    public bool PrevPage()
    {
        // On page 0 the index is negative for any positive page size, so the call returns false.
        int prevPageFirstItemIndex = (_currentPage - 1) * _itemsPerPage;
        if (prevPageFirstItemIndex < 0)
        {
            return false;
        }
        _currentPage--;

        NotifyPageChanged();

        return true;
    }

    public void PrepareForUseInDeckEditor()
    {
        _fullCollection.ForEach(o => o.PrepareForUseInDeckEditor());
    }

    /// <summary>
    /// Picks the first family that already holds the id, or whose upgrade line includes it. A held
    /// id only raises its count. An upgrade or a new family goes through AddCard, is re-sorted
    /// without reapplying filters, and notifies the page.
    /// </summary>
    public void AddToCollection(int cardId, int num)
    {
        var isUpgrade = false;
        CardLevelsContainerData cardLevelsContainerData = null;
        foreach (var containerData in _fullCollection)
        {
            if (containerData.Contains(cardId))
            {
                cardLevelsContainerData = containerData;
                break;
            }
            if (containerData.GetInitialCard().IsOneOfLevelUpgrade(cardId))
            {
                cardLevelsContainerData = containerData;
                isUpgrade = true;
                break;
            }
        }
        var card = CardsDB.Get(cardId);

        if (cardLevelsContainerData == null)
        {
            cardLevelsContainerData = new CardLevelsContainerData();
            cardLevelsContainerData.Setup(card);
            
            // New families join both lists regardless of the current filter until the next
            // Sort(true).
            _collection.Add(cardLevelsContainerData);
            _fullCollection.Add(cardLevelsContainerData);
            isUpgrade = true;
        }

        if (isUpgrade)
        {
            cardLevelsContainerData.AddCard(card, num);
            
            Sort();

            //card added to page
            NotifyPageChanged();
            
        } else {
            cardLevelsContainerData.IncreaseCardsNum(card, num);
        }

        if (_listener != null)
        {
            _listener.OnCollectionChanged();
        }
    }
    public void RemoveFromCollection(CardLevelsContainerData container)
    {
        if (container == null)
        {
            return;
        }

        container.Clear();
        _collection.Remove(container);
        _fullCollection.Remove(container);

        // If removal leaves the current page past the end, it steps back one page. For example, on
        // page 2 at 3 per page, a collection shrinking to 6 moves it to page 1.
        if (_currentPage > 0)
        {
            int nextPageFirstItemIndex = _currentPage * _itemsPerPage;
            if (nextPageFirstItemIndex >= _collection.Count)
            {
                _currentPage--;
                NotifyPageChanged();
            }
        }

        if (_listener != null)
        {
            _listener.OnCollectionChanged();
        }
    }

    public CardLevelsContainerData FindContainerData(int cardId)
    {
        var containerData = _fullCollection.Find(o => o.Contains(cardId));
        return containerData;
    }

    public CardLevelsContainerData FindContainerByInitialCard(int initialCardId)
    {
        var containerData = _fullCollection.Find(o => o.GetInitialCard().id == initialCardId);
        return containerData;
    }

    public List<CardLevelsContainerData> GetCurrentPage()
    {
        var res = new List<CardLevelsContainerData>();
        int startIndex = _currentPage * _itemsPerPage;

        var hasSorted = false;
        // Steps back to the last page that has items when the collection has shrunk, notifying
        // once.
        while (startIndex >= _collection.Count && _currentPage > 0)
        {
            _currentPage--;
            startIndex = _currentPage * _itemsPerPage;
            hasSorted = true;
        }

        if (hasSorted)
            NotifyPageChanged();
        
        for (var i = startIndex; i < startIndex + _itemsPerPage && i < _collection.Count; i++)
        {
            res.Add(_collection[i]);    
        }

        return res;
    }

    /// <summary>
    /// With applySortType, _collection is rebuilt from _fullCollection and filtered by type. Both
    /// lists are then ordered by initial card id. The armor filter moves incompatible families to
    /// the end instead of removing them, and finally the family holding the pinned card is moved to
    /// the front.
    /// </summary>
    private void Sort(bool applySortType = false)
    {
        if (applySortType) 
        {
            _collection.Clear();
            _collection.AddRange(_fullCollection);
            if (_currentSortType != SortType.All)
            {
                for (int i = 0; i < _collection.Count; i++)
                {
                    var remove = false;
                    switch (_currentSortType)
                    {
                        case SortType.Use:
                            remove = !_collection[i].GetInitialCard().IsUse();
                            break;
                        case SortType.Move:
                            remove = !_collection[i].GetInitialCard().IsMove();
                            break;
                        case SortType.Equip:
                            remove = !_collection[i].GetInitialCard().IsEquip();
                            break;
                    }
                    if (remove)
                    {
                        _collection[i] = null;
                    }
                }
                // Slots are nulled during the loop and removed afterwards so the indexes stay
                // valid.
                _collection.RemoveAll(o => o == null);
            }
        }

        _collection.Sort(delegate(CardLevelsContainerData first, CardLevelsContainerData second)
        {
            if (first == null || second == null)
            {
                return 0;
            }
            return first.GetInitialCard().id.CompareTo(second.GetInitialCard().id);
        });

        _fullCollection.Sort(delegate(CardLevelsContainerData first, CardLevelsContainerData second)
        {
            if (first == null || second == null)
            {
                return 0;
            }
            return first.GetInitialCard().id.CompareTo(second.GetInitialCard().id);
        });

        if (applySortType && _currentArmorSort != -1)
        {
            var correctArmorType = (AccountData.ArmorType) _currentArmorSort;
            var removedFromCollection = new List<CardLevelsContainerData>();
            for (var i = 0; i < _collection.Count; i++)
            {
                var cardData = _collection[i];
                if (!cardData.GetInitialCard().IsCompatibleArmorType(correctArmorType))
                {
                    removedFromCollection.Add(cardData);
                    _collection[i] = null;
                }
            }
            _collection.RemoveAll(o => o == null);
            // Incompatible families follow the compatible ones and keep their id order.
            _collection.AddRange(removedFromCollection);
            removedFromCollection.Clear();
        }

        if (_specialFirstCardId != -1)
        {
            // make first the special card if we have it
            var specialCardData = _collection.Find((o) => { return o.Contains(_specialFirstCardId); });
            if (specialCardData != null)
            {
                _collection.Remove(specialCardData);
                _collection.Insert(0, specialCardData);
            }
        }
    }

    private void NotifyPageChanged()
    {
        if (_listener != null)
        {
            _listener.OnPageChanged();
        }
    }
}
