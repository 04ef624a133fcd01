/*
 * Randomizes the look of a parade figure at Start. It builds five combinations of cap, hair,
 * glasses and queue-tail transforms, picks one at random and activates each transform in it.
 * Building the list already draws a random hair and glasses for every slot that uses them and
 * gives each drawn hair a random material, whether or not that combination is picked.
 */
using System;
using UnityEngine;

public class ParadeAccompaniedRandomer : MonoBehaviour
{
	[SerializeField]
	private Transform Cap; 

	[SerializeField]
	private Transform QueueTail;

	[SerializeField, Space(5), Header("HeadMaterials")]
	private Material[] HairMatList; 

	[SerializeField, Space(20), Space(5), Header("Heairs")]
	private Transform[] HairsList;

	[SerializeField, Space(5), Header("Glasses")]
	private Transform[] GlassList;

	[SerializeField]
	private CastomAccompanied[] accompaniedList;
	private CastomAccompanied[] allAccompanieds;

	private CastomAccompanied GetRandomAccompanFrom(CastomAccompanied[] accompanieds)
	{
		// Integer Random.Range excludes the upper bound, so any index from 0 to Length-1 can come
		// out; the array must be non-empty.
		return accompanieds[UnityEngine.Random.Range(0, accompanieds.Length)];
	}

	//Faking
	private CastomAccompanied[] GetAllVariableAccompanied()
	{
		CastomAccompanied[] fakeCastomAccompanie = new CastomAccompanied[]
		{
			new CastomAccompanied(QueueTail), 			//Wihout anything
			new CastomAccompanied(Cap, QueueTail), 			//Only Cap
			new CastomAccompanied(Cap, GetRandomGalss(), QueueTail), 	// Cap with Galls
			new CastomAccompanied(GetRandomHair(), GetRandomGalss()), 	// Hair with Galls
			new CastomAccompanied(GetRandomHair()) 				// Only hair
		};

		return fakeCastomAccompanie;
	}
	private Transform GetRandomGalss()
	{
		return GlassList[ UnityEngine.Random.Range(0,GlassList.Length)];
	}
	private Transform GetRandomHair()
	{
		Transform hair = HairsList[UnityEngine.Random.Range(0,HairsList.Length)];

		// Sets the material on the shared hair transform itself, so when the same hair is drawn
		// twice, the last material drawn remains.
		hair.GetComponent<MeshRenderer>().material = GetRandomHairMaterials();
		return hair;
	}

	private Material GetRandomHairMaterials()
	{
		return HairMatList[ UnityEngine.Random.Range(0,HairMatList.Length)];
	}

	private void Start()
	{
		this.allAccompanieds = this.GetAllVariableAccompanied();
		CastomAccompanied randomCastom =  this.GetRandomAccompanFrom(this.allAccompanieds);
		randomCastom.ActiveCustomers();
	}

	private class CastomAccompanied 
	{
		public CastomAccompanied(params Transform[] items)
		{
			this.Castoms = new Transform[items.Length];

			for (int i = 0; i < items.Length; i++)
			{
				Castoms[i] = items[i];
			}
		}

		public Transform[] Castoms { get; private set; }  

		/// <summary>
		/// Only activates; objects outside the chosen combination keep whatever active state they
		/// already had.
		/// </summary>
		public void ActiveCustomers()
		{
			foreach (var customer in this.Castoms)
			{
				customer.gameObject.SetActive(true);
			}
		}
	}
}
