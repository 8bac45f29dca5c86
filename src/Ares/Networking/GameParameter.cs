/*
 * Holds named string parameters for a game session and reads them back as typed values.
 * GameParameterKey values become lowercase names, a GameParameter pairs a name with a string
 * value, and GameParameters keeps them in a set compared by both name and value. The extension
 * methods let lookups and typed reads run on null arrays or null parameters, returning a fallback
 * the caller chooses instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LansaLix.Ares.Networking;

public static class GameParametersExtensions
{
	/// <summary>
	/// Returns the enum member name in lowercase, which is the form stored in GameParameter.name
	/// and matched by every lookup here.
	/// </summary>
	public static string GetName(this GameParameterKey key)
	{
		return key.ToString().ToLowerInvariant();
	}

	public static GameParameter GetParameter(this GameParameter[] gameParameters, GameParameterKey key)
	{
		if (gameParameters == null)
		{
			return null;
		}
		// Scans linearly and returns the first parameter whose name matches; null entries are
		// passed over through the null-conditional, and a missing key gives null.
		return gameParameters.FirstOrDefault((GameParameter p) => p?.name == key.GetName());
	}

	public static bool TryGetValueAsBool(this GameParameter.IReadonly gameParameter, out bool value)
	{
		if (gameParameter == null)
		{
			value = false;
			return false;
		}
		// Relies on bool.TryParse, so "True" or "false" parse but "1" or "yes" do not.
		return bool.TryParse(gameParameter.GetValue(), out value);
	}

	public static bool GetValueAsBool(this GameParameter.IReadonly gameParameter, bool failureValue)
	{
		if (!gameParameter.TryGetValueAsBool(out var value))
		{
			return failureValue;
		}
		return value;
	}

	public static bool TryGetValueAsInt(this GameParameter.IReadonly gameParameter, out int value)
	{
		if (gameParameter == null)
		{
			value = 0;
			return false;
		}
		// Relies on int.TryParse, so an out-of-range number such as 3000000000 fails and leaves
		// the value at 0.
		return int.TryParse(gameParameter.GetValue(), out value);
	}

	public static int GetValueAsInt(this GameParameter.IReadonly gameParameter, int failureValue)
	{
		if (!gameParameter.TryGetValueAsInt(out var value))
		{
			return failureValue;
		}
		return value;
	}

	public static bool TryGetValueAsString(this GameParameter.IReadonly gameParameter, out string value)
	{
		if (gameParameter == null)
		{
			value = string.Empty;
			return false;
		}
		// Succeeds for any non-null parameter, even when its value is empty or null.
		value = gameParameter.GetValue();
		return true;
	}

	public static string GetValueAsString(this GameParameter.IReadonly gameParameter, string failureValue)
	{
		if (!gameParameter.TryGetValueAsString(out var value))
		{
			return failureValue;
		}
		return value;
	}
}
public sealed class GameParameters : GameParameters.IReadonly, IEnumerable<GameParameter.IReadonly>, IEnumerable
{
	public interface IReadonly : IEnumerable<GameParameter.IReadonly>, IEnumerable
	{
		bool TryGetParameter(GameParameterKey key, out GameParameter.IReadonly gameParameter);

		GameParameters Copy();

		GameParameter[] ToArrayCopy();

		bool Equals(object obj);

		int GetHashCode();
	}

	public const string HubWorldParameter = "hub";

	public const string RunWorldParameter = "run";

	public const int MaxPlayerHubCountHard = 30;

	/// <summary>
	/// The set uses GameParameter's name-and-value equality, so "a:1" and "a:2" are both kept while
	/// a second "a:1" is dropped.
	/// </summary>
	private readonly HashSet<GameParameter> _gameParameters = new HashSet<GameParameter>();

	public GameParameters()
	{
	}

	public GameParameters(params GameParameter[] gameParameters)
		: this((IEnumerable<GameParameter>)gameParameters)
	{
	}

	public GameParameters(IEnumerable<GameParameter> gameParameterList)
	{
		foreach (GameParameter gameParameter in gameParameterList)
		{
			// Each incoming parameter is copied, so later changes to the caller's objects do not
			// reach this set.
			AddParam(gameParameter.Copy());
		}
	}

	public void AddParam(GameParameter gameParameter)
	{
		_gameParameters.Add(gameParameter);
	}

	public bool TryGetParameter(GameParameterKey key, out GameParameter.IReadonly gameParameter)
	{
		// When two values are stored under one name, which one is found depends on the set's
		// iteration order.
		GameParameter foundParameter = _gameParameters.FirstOrDefault((GameParameter p) => p.name == key.GetName());
		gameParameter = foundParameter;
		return foundParameter != null;
	}

	public GameParameters Copy()
	{
		return new GameParameters(_gameParameters);
	}

	/// <summary>
	/// Returns the stored instances themselves, whereas ToArrayCopy returns fresh copies.
	/// </summary>
	public GameParameter[] ToArray()
	{
		return _gameParameters.ToArray();
	}

	public GameParameter[] ToArrayCopy()
	{
		return Copy().ToArray();
	}

	public IEnumerator<GameParameter.IReadonly> GetEnumerator()
	{
		foreach (GameParameter gameParameter in _gameParameters)
		{
			yield return gameParameter;
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public override bool Equals(object obj)
	{
		if (!(obj is GameParameters gameParameters))
		{
			return false;
		}
		// Two sets are equal when they hold the same name-value pairs, regardless of insertion
		// order.
		return _gameParameters.SetEquals(gameParameters._gameParameters);
	}

	public override int GetHashCode()
	{
		// Order-independent combination of the element hashes, matching Equals on set contents.
		int hash = -1367146680;
		foreach (GameParameter gameParameter in _gameParameters)
		{
			hash = unchecked(hash + gameParameter.GetHashCode());
		}
		return hash;
	}

	public override string ToString()
	{
		using UsingGenericPoolObject<StringBuilder> pooledStringBuilder = GenericPools.GetStringBuilder(out var pooledObj);
		pooledObj.Append("GameParameters");
		foreach (GameParameter gameParameter in _gameParameters)
		{
			pooledObj.Append($"-{gameParameter}");
		}
		// The text is taken first, and the builder is cleared before the using statement returns
		// it to the pool; the output looks like "GameParameters-a:1-b:2".
		string result = pooledObj.ToString();
		pooledObj.Clear();
		return result;
	}
}
[Serializable]
public sealed class GameParameter : IVerifyHash, GameParameter.IReadonly
{
	public interface IReadonly
	{
		string GetName();

		string GetValue();

		GameParameter Copy();

		int GetVerifyHash(VerifyHash hash);

		bool Equals(object obj);

		int GetHashCode();
	}

	public string name = "";

	public string value = "";

	public GameParameter()
	{
	}

	public GameParameter(GameParameterKey gameParameterKey, string setValue)
	{
		name = gameParameterKey.GetName();
		value = setValue;
	}

	public string GetName()
	{
		return name;
	}

	public string GetValue()
	{
		return value;
	}

	public GameParameter Copy()
	{
		return new GameParameter
		{
			name = name,
			value = value
		};
	}

	public int GetVerifyHash(VerifyHash hash)
	{
		// The name is fed in before the value, so swapping them would change the verify hash.
		hash.Advance(name);
		hash.Advance(value);
		return hash.hash;
	}

	public override bool Equals(object obj)
	{
		if (!(obj is GameParameter gameParameter))
		{
			return false;
		}
		if (name == gameParameter.name)
		{
			return value == gameParameter.value;
		}
		return false;
	}

	public override int GetHashCode()
	{
		// Combines the name and value hashes, so parameters that are equal by Equals also hash
		// equally.
		return (unchecked(1477024672 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(name)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(value);
	}

	public override string ToString()
	{
		return name + ":" + value;
	}
}
