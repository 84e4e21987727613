/*
 * Copies a ContractResult's money amount and its Currency.ToString text once at construction; the
 * parameterless constructor uses a new ContractResult.
 */
using ProjectAutomata;

public class ContractResultUIView
{
    private ContractResult result;

    public string monetaryRewardString { get; private set; }
    public ulong money { get; private set; }

    public ContractResultUIView() : this(new ContractResult())
    {

    }

    public ContractResultUIView(ContractResult contractResult)
    {
        result = contractResult;

        monetaryRewardString = Currency.ToString(result.money);
        money = result.money;
    }
}
