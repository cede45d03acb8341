/*
 * Lists the ECU variables as editable rows grouped into tabs. ReloadData fetches the variable
 * descriptions and values, groups their indices by tab in varsDict and builds one TabElement per
 * tab. OnSetTab then recycles the current rows and creates a bool or short editor for each
 * variable in the selected tab. Edits come back through OnDataChange, which clamps the value to
 * the variable's range, writes it into ecuVars and raises the grid-changed flag. LockData disables
 * editing for current and later rows, and the public getters read by global variable index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GridUI
{
	public class VariablesScreen : ScrollWindow
	{
		[SerializeField] private RectTransform tabParent;
		[SerializeField] private RectTransform variableParent;
        [SerializeField] private ToggleGroup tabToggleGroup;
		[SerializeField] private GameObject headingsObject;

        List<TabElement> tabs;
    	List<OptionsElement> elements;

        ECUVariableInfo[] ecuInfo;
        ushort[] ecuVars;
        /// <summary>
        /// Maps each tab name to the indices, into ecuInfo and ecuVars, of the variables in that
        /// tab.
        /// </summary>
        Dictionary<string,List<int>> varsDict;

        string currentTab;
        bool locked;

        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            base.Initialise(prefabManager, spriteManager);

            locked = false;
            elements = new List<OptionsElement>();
            tabs = new List<TabElement>();
        }

        public override void SetActive(bool isActive)
        {
            // Tabs are recycled before the base deactivation, and data is reloaded on every
            // activation so rows show the current values.
            if(!isActive)
            {
                ClearTabs();
            }

            base.SetActive(isActive);

            if (isActive)
            {
                ReloadData();
            }
        }

        public void ReloadData()
        {
            Clear();
            ClearTabs();

            ecuInfo = VelroTroManager.instance.GetECUVariableInfo();
            ecuVars = VelroTroManager.instance.GetECUVariableValues();

            varsDict = new Dictionary<string, List<int>>();

            // With no values available, the headings are hidden and no tabs or rows are built.
            if (ecuVars != null)
            {
                headingsObject.SetActive(true);

            	for(int i = 0; i < ecuInfo.Length; i++)
            	{
                    string tab = ecuInfo[i].tab;

            		if(!varsDict.ContainsKey(tab))
            		{
            			varsDict[tab] = new List<int>();

                        // The selected tab survives reloads unless it is empty or no longer
                        // present; then the first tab found is used, e.g. a saved "Ignition" with
                        // tabs "Fuel" and "Boost" becomes "Fuel".
                        if(string.IsNullOrEmpty(currentTab) || !System.Array.Exists(ecuInfo, info => info.tab == currentTab))
                        {
                            currentTab = tab;
                        }
            		}

            		varsDict[tab].Add(i);
            	}

            	foreach(KeyValuePair<string,List<int>> kvp in varsDict)
            	{
            		TabElement element = prefabManager.Get<TabElement>();

                    element.Initialise(kvp.Key, kvp.Key, tabToggleGroup);
                    // Selecting a tab calls OnSetTab with its key, which rebuilds the rows.
                    element.onSelected += OnSetTab;
                    
            		element.transform.SetParent(tabParent, false);

            		tabs.Add(element);

                    if(kvp.Key == currentTab)
                    {
                        element.SetState(true);
                    }
                    else
                    {
                        element.SetState(false);
                    }
            	}

            	OnSetTab(currentTab);
            }
            else
            {
                headingsObject.SetActive(false);
            }
        }

        private void Clear()
        {
        	for(int i = 0; i < elements.Count; i++)
        	{
                elements[i].Clear();
                prefabManager.Recycle(elements[i].gameObject);
        	}
        	elements.Clear();
        }

        private void ClearTabs()
        {
        	for(int i = 0; i < tabs.Count; i++)
        	{
                tabs[i].Clear();
                prefabManager.Recycle(tabs[i].gameObject);
            }
        	tabs.Clear();
        }

        private void OnDataChange(string tab, int index, ushort val)
        {
        	// index is the row's position within the current tab, as passed to SetData in
        	// OnSetTab; varsDict maps it to the global variable index.
        	int varIndex = varsDict[tab][index];

			var info = ecuInfo[varIndex];

            // Example: with a range of 10 to 100, a value of 5 gives a negative percent, so the
            // value becomes 10 and the row is corrected to show it; values inside the range are
            // stored unchanged.
            float percent = (float)(val - info.minValue) / ((float)info.maxValue - info.minValue);

            if(percent < 0)
            {
                val = info.minValue;
                elements[index].SetValue(val);
            }
            else if(percent > 1)
            {
                val = info.maxValue;
                elements[index].SetValue(val);
            }

            ecuVars[varIndex] = val;
            GridFlags.gridDataChanged = true;
        }

        private void OnSetTab(string tabId)
        {
            Clear();
            currentTab = tabId;

            if (varsDict.ContainsKey(currentTab))
            {
                int index = 0;

                ECUVariableInfo info;
                OptionsElement element;

                var list = varsDict[currentTab];

                for (int i = 0; i < list.Count; i++)
                {
                    index = list[i];

                    info = ecuInfo[index];

                    if (info.variableIsBool)
                    {
                        element = prefabManager.Get<BoolElement>();
                    }
                    else
                    {
                        element = prefabManager.Get<ShortElement>();
                    }

                    element.Initialise();
                    element.SetData(info, i, OnDataChange);
                    element.SetValue(ecuVars[index]);

                    // Handlers are cleared first because elements come from the prefab pool and
                    // may still carry handlers from an earlier use; focusing a row focuses this
                    // window.
                    element.focusHelper.Clear();
                    element.focusHelper.onFocus += () =>
                    {
                        UIController.instance.FocusWindow = this;
                    };

                    // New rows follow the lock state set by LockData.
                    element.SetInteractable(!locked);
                    element.transform.SetParent(variableParent, false);
                    elements.Add(element);
                }
            }
        }

        public string GetName(int i)
        {
            return ecuInfo[i].name;
        }

        public float GetValue(int i)
        {
            // i is a global index into ecuVars, not a row index; the ushort value is returned
            // widened to a float.
            return ecuVars[i];
        }

        public int GetNumStats()
        {
            return ecuInfo.Length;
        }

        public void LockData(bool isLocked)
        {
            locked = isLocked;

            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].SetInteractable(!isLocked);
            }
        }
    }
}
