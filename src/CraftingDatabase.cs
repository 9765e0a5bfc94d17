/*
 * Loads crafting recipes from "Economy.Crafting" and indexes each CraftingData four ways: all
 * recipes per product, all recipes per building, the last recipe per product, and by recipe ID.
 * ParseRow fills all four indexes from each row, so list order follows the file. Lookups return
 * read-only views or empty collections for unknown keys, and null from the single-recipe getters.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class CraftingDatabase : CSVDatabase
{
    // top key - product id
    Dictionary<string, List<CraftingData>> m_CraftingRecipes = new Dictionary<string, List<CraftingData>>(); 
    // top key building id
    Dictionary<string, List<CraftingData>> m_BuildingRecipes = new Dictionary<string, List<CraftingData>>(); 
    // same as m_CraftingReceipes, but all subsequent receipes overwrite earlier ones. Basically it holds the "final word" for any item id
    Dictionary<string, CraftingData> m_RecipeByProduct = new Dictionary<string, CraftingData>();  
    // internal crafting ids
    Dictionary<string, CraftingData> m_RecipeById = new Dictionary<string, CraftingData>();

    private static CraftingDatabase s_Instance = null;
    private CraftingDatabase()
    {

    }

    static CraftingDatabase() { }
    public static CraftingDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new CraftingDatabase();
        }

        return s_Instance;
    }

    public void LoadDatabase()
    {
        string data = CloudDatabaseManager.Instance().GetDatabase("Economy.Crafting");
        LoadFromData(data, true, false);
        UnloadCSVData();
    }

    protected override void ParseRow(CSVRow entry)
    {
        // The same CraftingData instance goes into all four indexes, so the indexes share their
        // objects.
        CraftingData craftingData = new CraftingData(entry);

        if (m_CraftingRecipes.ContainsKey(craftingData.m_ProductId))
        {
            m_CraftingRecipes[craftingData.m_ProductId].Add(craftingData);
        }
        else
        {
            List<CraftingData> recipeList = new List<CraftingData>();
            recipeList.Add(craftingData);
            m_CraftingRecipes.Add(craftingData.m_ProductId, recipeList);
        }

        if (m_BuildingRecipes.ContainsKey(craftingData.m_BuildingId))
        {
            m_BuildingRecipes[craftingData.m_BuildingId].Add(craftingData);
        }
        else
        {
            var recipeList = new List<CraftingData>();
            recipeList.Add(craftingData);
            m_BuildingRecipes.Add(craftingData.m_BuildingId, recipeList);
        }

        // Plain assignment, so when two rows make the same product, the second row is the one kept
        // here.
        m_RecipeByProduct[craftingData.m_ProductId] = craftingData;
        if (m_RecipeById.ContainsKey(craftingData.m_Id))
        {
            // Only logs an error; the next line then overwrites the earlier row, so the last row wins.
            UnityEngine.Debug.LogError("Recipe " + craftingData.m_Id + " is duplicated!");
        }
        m_RecipeById[craftingData.m_Id] = craftingData;
    }

    /// <summary>
    /// AsReadOnly wraps the stored list without copying it. Callers cannot add or remove entries,
    /// but the view reflects the list as it is.
    /// </summary>
    public ReadOnlyCollection<CraftingData> GetProductRecipes(string itemId)
    {
        if (m_CraftingRecipes.ContainsKey(itemId))
        {
            return m_CraftingRecipes[itemId].AsReadOnly();
        }

        // An unknown product gets a new empty collection rather than null.
        return new List<CraftingData>().AsReadOnly(); // return an empty vector
    }

    public ReadOnlyCollection<CraftingData> GetBuildingRecipes(string buildingId)
    {
        if (m_BuildingRecipes.ContainsKey(buildingId))
        {
            return m_BuildingRecipes[buildingId].AsReadOnly();
        }

        return new List<CraftingData>().AsReadOnly(); // return an empty vector
    }

    /// <summary>
    /// Returns null for an unknown ID. For a duplicated ID, it returns the last row loaded.
    /// </summary>
    public CraftingData GetRecipeById(string id)
    {
        if(m_RecipeById.ContainsKey(id))
        {
            return m_RecipeById[id];
        }

        return null;
    }

    public CraftingData GetRecipeByProduct(string productId)
    {
        if (m_RecipeByProduct.ContainsKey(productId))
        {
            return m_RecipeByProduct[productId];
        }

        return null;
    }

    /// <summary>
    /// Returns the dictionary itself, not a copy. Editing it changes lookups by ID but not the
    /// other three indexes.
    /// </summary>
    public Dictionary<string, CraftingData> GetAllRecipes()
    {
        return m_RecipeById;
    }
}
