namespace ECF_Padrao
{
    /// <summary>
    /// Modelo do ECF (Configuracoes.config_1, combo de modelos, padrão 8). Os valores seguem a ordem
    /// de AbreComunicacao, o único switch com os oito modelos, cujo último é o Sat do padrão 8.
    /// </summary>
    public enum modeloECF
    {
        Bematech = 3,
        Daruma = 4,
        Elgin = 6,
        Epson = 1,
        Sweda = 2,
        Sat = 8,
        Dataregis = 5,
        Itautec = 7
    }
}
