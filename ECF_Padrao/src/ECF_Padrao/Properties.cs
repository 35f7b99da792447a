namespace ECF_Padrao.Properties
{
    /// <summary>Recursos do ECF_Padrao (nenhum membro é usado; só o using de ExibeRelacaoDia).</summary>
    internal class Resources
    {
    }
}
