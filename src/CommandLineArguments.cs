/*
 * The flags that a dedicated lobby server reads from its command line. ServerSceneSwitch, the
 * values of LobbyServerHost, LobbyServerPort, LobbyServerMaxConnections, LobbyServerMaxPlayers,
 * LobbyServerTickRate and LobbyServerSslCertJson are taken from the argument that follows the
 * flag; LobbyServerSSL and LobbyTournamentServer are switches.
 */
public static class CommandLineArguments
{
    public const string ServerSceneSwitch = "-scene";
    public const string LobbyServerHost = "-host";
    public const string LobbyServerPort = "-port";
    public const string LobbyServerSSL = "-ssl";
    public const string LobbyServerMaxConnections = "-maxconnections";
    public const string LobbyServerMaxPlayers = "-maxplayers";
    public const string LobbyServerTickRate = "-tickrate";
    public const string LobbyServerSslCertJson = "-sslcert";
    public const string LobbyTournamentServer = "-tournament";
}
