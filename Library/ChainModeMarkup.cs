
/*
 * Declares a two-value choice, Parameters or Data; defaults to Parameters.
 */
namespace Library {
public enum ChainModeMarkup {
	Parameters,
	Data
}

}
