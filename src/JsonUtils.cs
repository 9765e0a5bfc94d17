/*
 * Converts Unity Vector2 and Color values, and lists of colours, to and from Json.NET objects with
 * keys "x"/"y" and "r"/"g"/"b"/"a", so each To method's output can be read back by its matching
 * From method.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class JsonUtils {
	public JsonUtils () {
	}


	static public JObject	Vector2ToJObject( Vector2 vec ) {
		JObject jo = new JObject();
		jo["x"] = vec.x;
		jo["y"] = vec.y;
		return( jo );
	}
	
	
	static public Vector2	Vector2FromJObject( JToken jo ) {
		return( new Vector2( (float)(jo["x"]), (float)(jo["y"]) ) );
	}
	
	static public JObject	Color2ToJObject( Color col ) {
		JObject jo = new JObject();
		jo["r"] = col.r;
		jo["g"] = col.g;
		jo["b"] = col.b;
		jo["a"] = col.a;
		return( jo );
	}
	
	
	static public Color	ColorFromJObject( JToken jo ) {
		// Every channel, alpha included, is overwritten below, so the white start value never
		// survives.
		Color col = Color.white;
		col.r = (float)(jo["r"]);
		col.g = (float)(jo["g"]);
		col.b = (float)(jo["b"]);
		col.a = (float)(jo["a"]);
		return( col );
	}

	
	static public JArray		ColourListToJArray( List<Color> colourList ) {
		JArray ja = new JArray();
		for ( int i=0; i<colourList.Count; i++ ) {
			ja.Add( Color2ToJObject( colourList[i] ) );
		}
		return ja;
	}
	
	
	/// <summary>
	/// Keeps the array's order, so the gradient frames written by ColourListToJArray come back in
	/// the same sequence.
	/// </summary>
	static public List<Color>	ColourListFromJArray( JArray data ) {
		List<Color> colourList = new List<Color>();
		for ( int i=0; i<data.Count; i++ ) {
			colourList.Add( ColorFromJObject( data[i] ) );
		}
		return colourList;
	}
}
