/*
 * Identifies which UI context a logistic request view model appears in.
 */
namespace ProjectAutomata
{
    public enum LogisticRequestViewModelContext
    {
        NONE = 0,
        REQUESTS_MODULE = 1,
        LOGISTIC_ROUTES_PANEL = 2,
    }
}
