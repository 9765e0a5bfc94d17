/*
 * Holds one in-app purchase product from a CSV row: id, premium and sunshine rewards, store ids,
 * icon and a fallback price. Once a store product is attached to m_Product, price, title and
 * description come from its localized metadata. Before that, the CSV price and dictionary phrases
 * keyed by the product id are used.
 */
using UnityEngine;
using System;
using Jet.SVG;

public class IAPProductData
{
    public string m_ProductId               = string.Empty;
    public int m_PremiumReward              = 0;
    public int m_SunshineSecs               = 0;
    public string m_BadgePhrase             = string.Empty;

    private string m_Price                  = string.Empty;
    /// <summary>
    /// Not set by the constructor. The getters switch their source depending on whether this is
    /// null.
    /// </summary>
    public UnityEngine.Purchasing.Product m_Product;

    public string m_ShowSavingVS            = string.Empty;
    public string m_AppleGoogleId           = string.Empty;
    public string m_AmazonId                = string.Empty;

    public string m_Icon                    = string.Empty;
    
    public IAPProductData( CSVDatabase.CSVRow entry )
    {
        this.m_ProductId = entry.GetString("ID");
        this.m_PremiumReward = entry.GetInteger("PremiumReward");
        this.m_SunshineSecs = entry.GetInteger("SunshineSecs");
        this.m_Price = entry.GetString("Price");

        this.m_BadgePhrase = entry.GetString("BadgePhrase");
        this.m_AppleGoogleId = entry.GetString("AppleGoogleID");
        this.m_AmazonId = entry.GetString("AmazonID");
        this.m_Icon = entry.GetString("Icon");
        this.m_ShowSavingVS = entry.GetString("ShowSavingVS");
    }

    public string GetPrice()
    {
        if (this.m_Product != null)
        {
            return this.m_Product.metadata.localizedPriceString;
        }

        return this.m_Price;
    }

    public string GetTitle()
    {
        if (this.m_Product != null)
        {
            string phrase = this.m_Product.metadata.localizedTitle;

            // remove the ' (Frog Bog)' tag from the end
            if (phrase.Contains("(") && phrase.Contains(")"))
            {
                int openBracketIdx = phrase.IndexOf( '(' );
                int closeBracketIdx = phrase.IndexOf( ')' );

                // Everything from the first '(' onward is dropped and the rest trimmed, so "Coin
                // Pack (Game)" becomes "Coin Pack".
                phrase = phrase.Substring(0, openBracketIdx);
            }            

            return phrase.Trim();
        }

        return Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(this.m_ProductId);
    }

    public string GetDescription()
    {
        if (this.m_Product != null)
        {
            string phrase = this.m_Product.metadata.localizedDescription;
        
            // remove the ' (Frog Bog)' tag from the end
            if (phrase.Contains("(") && phrase.Contains(")"))
            {
                int openBracketIdx = phrase.IndexOf('(');
                int closeBracketIdx = phrase.IndexOf(')');

                // Same cut as the title: text from the first '(' onward is removed before
                // trimming.
                phrase = phrase.Substring(0, openBracketIdx);
            }            

            return phrase.Trim();
        }

        // The description phrase key is the product id plus "_Desc".
        return Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(this.m_ProductId + "_Desc");
    }
}
