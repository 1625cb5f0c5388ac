using System;
using System.Collections.Generic;

/// <summary>
/// Expands an axiom by GenerationRules, leftmost symbol first, into an endless sequence of names:
/// when one expansion of the axiom is used up, the axiom is expanded again. Among a rule's
/// alternatives that the logic state allows, one is picked with the given random generator, so the
/// same rules, axiom, seed and state give the same sequence.
/// </summary>
public class SequenceProducer
{
	private GenerationRules rules;
	private string axiom;
	private System.Random rng;
	private int logicState;
	// symbols still to expand or yield, each with the mode flags it carries
	private Stack<KeyValuePair<string, int>> pending = new Stack<KeyValuePair<string, int>>();

	public SequenceProducer(GenerationRules rules, string axiom, System.Random rng, int logicState)
	{
		this.rules = rules;
		this.axiom = axiom;
		this.rng = rng;
		this.logicState = logicState;
	}

	/// <summary>
	/// The next name of the sequence and its mode flags; null when an expansion of the axiom yields
	/// no name at all.
	/// </summary>
	public string GetNextSymbol(out int modeFlags)
	{
		bool restarted = false;
		for (;;)
		{
			if (pending.Count == 0)
			{
				if (restarted)
				{
					modeFlags = 0;
					return null;
				}
				restarted = true;
				pending.Push(new KeyValuePair<string, int>(axiom, 0));
			}

			KeyValuePair<string, int> symbol = pending.Pop();
			List<GenerationRules.Alternative> alternatives;
			if (!rules.rules.TryGetValue(symbol.Key, out alternatives))
			{
				modeFlags = symbol.Value;
				return symbol.Key;
			}

			List<GenerationRules.Alternative> allowed = alternatives.FindAll(a => (a.required & logicState) == a.required);
			if (allowed.Count == 0)
				continue;

			GenerationRules.Alternative chosen = allowed[rng.Next(allowed.Count)];
			for (int i = chosen.symbols.Length - 1; i >= 0; --i)
				pending.Push(new KeyValuePair<string, int>(chosen.symbols[i], symbol.Value | chosen.modes));
		}
	}
}
