/*
 * Carries the rule symbol now shown, sent with each RuleChanged event.
 */
using System;

namespace EbnfVisualizer
{
	public class RuleChangedEventArgs : EventArgs
	{
	  public RuleChangedEventArgs (Symbol s)
	  {
	    this.Symbol = s;
	  }
	  public Symbol Symbol
	  {
	    get;
	    set;
	  }
	}
}
