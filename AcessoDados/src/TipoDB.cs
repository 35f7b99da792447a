namespace AcessoDados
{
    /// <summary>
    /// The database a connection is opened on. ConexaoDB maps Local, Rede, SIEM and PDV1 to PDV10
    /// to their .ini files; the other names that callers use are aliases of those roles.
    /// </summary>
    public enum TipoDB
    {
        Local,
        Rede,
        SIEM,
        PDV1,
        PDV2,
        PDV3,
        PDV4,
        PDV5,
        PDV6,
        PDV7,
        PDV8,
        PDV9,
        PDV10,

        // The PDV's own database.
        Access = Local,
        SqlServer = Local,
        Bancodecupom = Local,
        BancoPadrao = Local,
        Desenvolvedor = Local,
        firebird = Local,
        Firebird = Local,
        Cadastro = Local,

        // The shared server.
        Servidor = Rede,
        SQlServerPreferencial = Rede,
        PostgreSQL = Rede,

        // The SAT manager: terminal 1 uses ARQ, terminal n uses ARQ(n+1).
        ARQ = PDV1,
        ARQ3 = PDV2,
        ARQ4 = PDV3,
        ARQ5 = PDV4,
        ARQ6 = PDV5,
        ARQ7 = PDV6,
        ARQ8 = PDV7,
        ARQ9 = PDV8,
        ARQ10 = PDV9,
        ARQ11 = PDV10,
        ARQ_SIEM = SIEM
    }
}
