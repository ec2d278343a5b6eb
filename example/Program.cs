// Two game clients play one game of Burraco through MultiplayerManager on the stand-in server
// from stubs/ (not the real multiplayer server). Every GameAction goes out as a Move written by
// BurracoSerializer and is processed when ReceiveGameAction hands it back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Burraco.Logic;
using StandIn;
using VelteVio.Multiplayer;

/// <summary>
/// One player's side of the match: its connection through MultiplayerManager, the Game it builds
/// when the match starts, and a record of what it processed.
/// </summary>
class Client
{
    static readonly BurracoSerializer Serializer = new BurracoSerializer();

    public readonly string Name;
    public readonly MultiplayerManager<Room, Invite> Manager;
    /// <summary>
    /// A description of every processed action, in order; Main compares both clients' lists.
    /// </summary>
    public readonly List<string> Played = new List<string>();
    public Game Game;
    public GameFinalScore Scores;
    /// <summary>
    /// True from an accepted SendMove until that move comes back, so the client never has two
    /// actions of its own in flight.
    /// </summary>
    bool waitingForMyAction;

    public Client(string name, StandInServer server, Func<byte[]> createMatchInitializer)
    {
        Name = name;
        Manager = new MultiplayerManager<Room, Invite>(server.NewClient(), new StandInInviteFactory(), createMatchInitializer);
        Manager.MatchStarted += (s, e) =>
        {
            Game = Game.CreateGame(Read<GameInitializer>(e.Value));
            // as gives null for other change types, so Scores keeps its value until an EndGame
            // arrives.
            Game.GameStateChange += (g, change) => Scores = (change.Change as EndGame)?.Scores ?? Scores;
        };
        Manager.Connect(new User(name, name, 1));
    }

    public static byte[] Write(object value)
    {
        var stream = new MemoryStream();
        Serializer.Serialize(stream, value);
        return stream.ToArray();
    }

    public static T Read<T>(byte[] bytes)
    {
        return (T)Serializer.Deserialize(new MemoryStream(bytes), null, typeof(T));
    }

    int Seat
    {
        // The seat given by the room's match order doubles as the player id in the game.
        get { return Manager.CurrentRoom.MatchOrderForUser(Name); }
    }

    void Send(GameAction action)
    {
        // A refused send returns false, which leaves the client free to try again on a later Play.
        waitingForMyAction = Manager.SendMove(new Move { Type = MoveType.GameAction, BinaryContent = Write(action) });
    }

    /// <summary>
    /// Processes the actions handed back, then, on this player's turn, sends the next one.
    /// </summary>
    public void Play()
    {
        if (Game == null)
            return;
        // The server sends each move back to its sender too, so game state changes only here, in
        // delivery order. Both clients therefore process the same sequence.
        while (Manager.ReceiveGameAction(out var move))
        {
            var action = Read<GameAction>(move.BinaryContent);
            Game.Process(action);
            Played.Add(Describe(action));
            if (move.SenderId == Name)
                waitingForMyAction = false;
        }
        var state = Game.GameState;
        if (waitingForMyAction || state.Finished)
            return;
        if (!state.Started)
        {
            // Only seat 0 sends StartGame, so the deal happens once; its PlayerId stays 0.
            if (Seat == 0)
                Send(new StartGame());
        }
        else if (state.CurrentPlayerId == Seat && state.TurnPhase == TurnPhase.Draw)
            Send(new Draw { PlayerId = Seat });
        else if (state.CurrentPlayerId == Seat)
            Send(state.CurrentPlayer.Mano.Cards.Select(c => new Discard { PlayerId = Seat, SelectedCard = c })
                .First(d => Game.Validate(d) == ActionValidity.Ok));
    }

    static string Describe(GameAction action)
    {
        var discard = action as Discard;
        // A Discard names its card. For example, id 6 gives rank 6 % 13 + 1 = 7 and suit 0, so the
        // line reads "Discard of 7 Cuori by player 1".
        return discard == null ? string.Format("{0} by player {1}", action.GetType().Name, action.PlayerId)
            : string.Format("Discard of {0} by player {1}", discard.SelectedCard, action.PlayerId);
    }
}

static class Program
{
    static int Main()
    {
        var server = new StandInServer();
        Func<byte[]> createMatchInitializer = () => Client.Write(new GameInitializer
        {
            numberOfPlayers = 2, gameMode = GameMode.ClassicBurraco, randomSeed = 2026, matchState = new MatchState(),
        });
        var a = new Client("anna", server, createMatchInitializer);
        var b = new Client("bruno", server, createMatchInitializer);
        server.Deliver();

        Room room = null;
        // room is set by the callback and is read only after Deliver has run the queued events.
        a.Manager.CreateRoom(new CreateRoomOptions(2), r => room = r.Result);
        server.Deliver();
        b.Manager.JoinRoom(room.Id, -1);
        server.Deliver();

        // Each frame both clients act, then the server delivers; the loop stops once both games
        // are finished or after 10000 frames.
        for (var frame = 0; frame < 10000 && !(a.Game != null && a.Game.GameState.Finished && b.Game.GameState.Finished); frame++)
        {
            a.Play();
            b.Play();
            server.Deliver();
        }
        a.Manager.EndMatch();
        server.Deliver();

        for (var i = 0; i < a.Played.Count; i++)
            Console.WriteLine("{0,3}. {1}", i + 1, a.Played[i]);
        foreach (var client in new[] { a, b })
            Console.WriteLine("{0} sees the final scores: team 0 {1}, team 1 {2}", client.Name, client.Scores[0].Totale, client.Scores[1].Totale);
        // The clients agree when their action lists and both team totals match; the exit code is
        // then 0, otherwise 1.
        var same = a.Played.SequenceEqual(b.Played) && a.Scores[0].Totale == b.Scores[0].Totale && a.Scores[1].Totale == b.Scores[1].Totale;
        Console.WriteLine(same ? "Both clients played the same game." : "The clients disagree.");
        return same ? 0 : 1;
    }
}
