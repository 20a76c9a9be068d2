/*
 * Maps store product ids to the gold they grant and the sprite that shows each pack, and holds
 * Steam app ids as static fields.
 */
using System.Linq;
using System;
using Steamworks;
using UnityEngine;
using SaveData;
using ProtoBuf;
using ProtoBuf.Meta;
using System.Security.Cryptography;
using Unibill;
using Unibill.Impl;



public class InAppDetails
{
	public InAppDetails ()
	{
	}

	private static string[] goldPackIds = new string[] { "CurrencyPack001", "CurrencyPack002", "CurrencyPack003", "CurrencyPack004" };
	/// <summary>
	/// True only for the four ids in goldPackIds, compared exactly, including case.
	/// </summary>
	public static bool IsGoldPurchase(string unibill_id) {
		return goldPackIds.Contains (unibill_id);
	}
	/// <summary>
	/// Unknown ids give 0, for example "CurrencyPack002" gives 800; keep this switch and
	/// goldPackIds in step.
	/// </summary>
	public static int HowMuchGoldFor(string unibill_id) {
		switch (unibill_id) {
		case "CurrencyPack001": return 300;
		case "CurrencyPack002": return 800;
		case "CurrencyPack003": return 1500;
		case "CurrencyPack004": return 10000;
		}
		return 0;
	}
	
	/// <summary>
	/// Unknown ids fall back to Helper.EmptySprite.
	/// </summary>
	public static string SpriteFor(string unibill_id) {
		switch (unibill_id) {
		case "CurrencyPack001": return "buygold_somegold";
		case "CurrencyPack002": return "buygold_moregold";
		case "CurrencyPack003": return "buygold_muchgold";
		case "CurrencyPack004": return "buygold_mostgold";
		}
		return Helper.EmptySprite;
	}
	
	
	/// <summary>
	/// Static but not readonly, so any code can reassign these ids.
	/// </summary>
	public static AppId_t EpicMountId = (AppId_t)363702u;
	public static AppId_t DDELocationId = (AppId_t)363703u;
	public static AppId_t Expansion2Id = (AppId_t)420640u;
}
