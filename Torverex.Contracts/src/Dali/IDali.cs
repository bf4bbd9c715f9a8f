/*
 * Entry point to DALI: the lines to address and the configurations to assign.
 */
namespace Torverex.Contracts.Dali
{
    public interface IDali
    {
        IDaliLines Lines { get; }
        IDaliConfigurations Configurations { get; }
    }
}
