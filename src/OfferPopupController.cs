using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the offers that can pop up after a run and picks the next one to show: offers take turns
/// in the order they were added, skipping those not eligible or still in their cooldown.
/// </summary>
public static class OfferPopupController
{
	public class Offer
	{
		public string tag;
		public DraranorMessages.Popup popup;
		public Func<bool> isEligible;
		public float cooldown;
		public float lastShown = float.NegativeInfinity;

		public bool ready { get { return Time.realtimeSinceStartup - lastShown >= cooldown && isEligible(); } }
	}

	static List<Offer> offers = new List<Offer>();
	static int lastShownIndex = -1;

	/// <summary>
	/// Adds an offer; one added again under the same tag replaces the earlier one.
	/// </summary>
	public static void AddOffer(string tag, DraranorMessages.Popup popup, Func<bool> isEligible, float cooldown)
	{
		Offer offer = new Offer { tag = tag, popup = popup, isEligible = isEligible, cooldown = cooldown };
		int index = offers.FindIndex(o => o.tag == tag);
		if (index >= 0)
			offers[index] = offer;
		else
			offers.Add(offer);
	}

	/// <summary>
	/// Shows the first ready offer after the one shown last. Returns false when none is ready.
	/// </summary>
	public static bool ShowAnOffer(Action<Offer> show)
	{
		for (int i = 1; i <= offers.Count; i++)
		{
			int index = (lastShownIndex + i) % offers.Count;
			Offer offer = offers[index];
			if (offer.ready)
			{
				lastShownIndex = index;
				offer.lastShown = Time.realtimeSinceStartup;
				show(offer);
				return true;
			}
		}
		return false;
	}
}
