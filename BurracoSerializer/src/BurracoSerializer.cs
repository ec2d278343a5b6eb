/*
 * Reads and writes the Burraco.Logic game types as protocol-buffer messages through protobuf-net's
 * ProtoWriter and ProtoReader, with a typed Write and Read overload for each type instead of
 * reflection. The base TypeModel asks GetKeyImpl for a type's integer key, then calls Serialize or
 * Deserialize with that key, and each of these switches to the matching overload. The overloads
 * call one another for nested members, wrapping every nested object in a length-delimited
 * sub-item, so a GameReplay descends through GameInitializer, MatchState and its action list down
 * to single cards. The only shared state is the static type-to-key table, which the static
 * constructor fills before any other member runs. Writers leave out many zero, false or null
 * members; readers create objects only when needed, skip unknown field numbers and append repeated
 * fields to collections the target object already holds.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using Burraco.Logic;
/// <summary>
/// Every key has to mean the same type in three places: the knownTypes table, the Serialize switch
/// and the Deserialize switch. A new type therefore needs a table entry and a case in both
/// switches. A key that resolves to different types in the two switches would write bytes that read
/// back as something else.
/// </summary>
public sealed class BurracoSerializer : TypeModel
{
    /// <summary>
    /// TryGetValue matches the exact Type object, so a class derived from a listed type gets no key
    /// of its own. It returns -1, which tells the base model that this model has no serializer for
    /// that type. A listed type returns its stored key, which can be shared with other types (see
    /// the action entries below).
    /// </summary>
    protected override int GetKeyImpl(Type type)
    {
        int key;
        if (knownTypes.TryGetValue(type, out key)) return key;
        return -1;
    }

    /// <summary>
    /// Created with capacity 24, which matches the 24 entries the static constructor adds, so
    /// filling it never grows the table. Lookups only read it after construction, so no locking is
    /// done around them.
    /// </summary>
    static readonly Dictionary<System.Type, int> knownTypes = new Dictionary<System.Type, int>(24);

    /// <summary>
    /// The runtime runs this once, before the class is first used. Dictionary.Add throws
    /// ArgumentException on a duplicate key, so each Type can be listed only once, although several
    /// Types may map to the same integer key.
    /// </summary>
    static BurracoSerializer()
    {
        // These six action classes all resolve to key 8, the GameAction key, so they are always
        // written through the wrapper that names the concrete class. Trace for a Discard:
        // GetKeyImpl returns 8, Serialize case 8 calls Write(GameAction), the "as Discard" test
        // matches, and field 6 is written as a sub-item holding Write(Discard). Reading with key 8
        // then rebuilds a Discard from that field number.
        knownTypes.Add(typeof(Burraco.Logic.Discard), 8);
        knownTypes.Add(typeof(Burraco.Logic.MakeRun), 8);
        knownTypes.Add(typeof(Burraco.Logic.PickUpAndMakeRun), 8);
        knownTypes.Add(typeof(Burraco.Logic.PickUp), 8);
        knownTypes.Add(typeof(Burraco.Logic.Draw), 8);
        knownTypes.Add(typeof(Burraco.Logic.StartGame), 8);
        knownTypes.Add(typeof(Burraco.Logic.Card), 6);
        knownTypes.Add(typeof(Burraco.Logic.GameState), 7);
        knownTypes.Add(typeof(Burraco.Logic.GameAction), 8);
        knownTypes.Add(typeof(Burraco.Logic.GameReplay), 9);
        knownTypes.Add(typeof(Burraco.Logic.MatchState), 10);
        knownTypes.Add(typeof(Burraco.Logic.SerializedCard), 11);
        knownTypes.Add(typeof(Burraco.Logic.GameMode), 12);
        knownTypes.Add(typeof(Burraco.Logic.SimpleZone), 13);
        knownTypes.Add(typeof(Burraco.Logic.Team), 14);
        knownTypes.Add(typeof(Burraco.Logic.TurnPhase), 15);
        knownTypes.Add(typeof(Burraco.Logic.RunId), 16);
        knownTypes.Add(typeof(Burraco.Logic.GameInitializer), 17);
        knownTypes.Add(typeof(Burraco.Logic.MatchMode), 18);
        knownTypes.Add(typeof(Burraco.Logic.GameFinalScore), 19);
        knownTypes.Add(typeof(Burraco.Logic.RunZone), 20);
        knownTypes.Add(typeof(Burraco.Logic.Player), 21);
        knownTypes.Add(typeof(Burraco.Logic.TeamFinalScore), 22);
        knownTypes.Add(typeof(Burraco.Logic.Run), 23);
    }

    /// <summary>
    /// Every Card is written as its SerializedCard form, with a single int field. Id is written as
    /// field 1 even when it is 0, unlike the optional ints in GameState or the actions, so a reader
    /// of a card message always finds that field.
    /// </summary>
    static void Write(Burraco.Logic.Card card, ProtoBuf.ProtoWriter writer) {
        Burraco.Logic.SerializedCard obj = (Burraco.Logic.SerializedCard)card;
        
        // The exact-type test means a class derived from SerializedCard is rejected rather than
        // written with only its base members. Its extra state would otherwise be lost without any
        // error.
        if (obj.GetType() != typeof(Burraco.Logic.SerializedCard)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.SerializedCard), obj.GetType());
        System.Int32 val = obj.Id;
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt32(val, writer);
    }
    /// <summary>
    /// The result is always a SerializedCard returned as a Card. A passed-in card is reused through
    /// the cast, so single members such as CannotDiscard are updated in place. List readers pass
    /// null, so each list element becomes a new object. An empty sub-message still produces a card,
    /// with Id left at its constructed value.
    /// </summary>
    static Burraco.Logic.Card Read(Burraco.Logic.Card card, ProtoBuf.ProtoReader reader) {
        Burraco.Logic.SerializedCard result = (Burraco.Logic.SerializedCard)card;
        
        int num;
        // ReadFieldHeader returns 0 at the end of the current sub-item or stream, which ends the
        // loop. Each pass handles one field, in whatever order the fields arrive. If field 1
        // appears twice, the later value wins.
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    // The card is created at its first field rather than up front, so a passed-in
                    // card is kept. NoteObject registers the new instance with the reader as soon
                    // as it exists, before its contents are read.
                    if(result == null) { result = new Burraco.Logic.SerializedCard(); ProtoReader.NoteObject(result, reader); }
                    System.Int32 typedVal = reader.ReadInt32();
                    result.Id = typedVal;
                    break;
                // Unknown field numbers are skipped instead of rejected, so a card message
                // carrying extra fields still reads. The object is still created here so that it
                // exists for the final return.
                default:
                    if(result == null) { result = new Burraco.Logic.SerializedCard(); ProtoReader.NoteObject(result, reader); }
                    reader.SkipField();
                    break;
            }
        }
        // This covers a message with no fields at all. Without it, a null input would be returned
        // as null.
        if(result == null) { result = new Burraco.Logic.SerializedCard(); ProtoReader.NoteObject(result, reader); }
        card = (Burraco.Logic.Card)result;
        return card;
    }
    /// <summary>
    /// Writes up to ten fields in ascending field number. A GameMode or TurnPhase whose underlying
    /// value is 0, a player id or winner id of 0, Finished equal to false, and null zones or arrays
    /// are left out entirely. A reader then keeps whatever GameState holds for those members after
    /// construction or before the merge.
    /// </summary>
    static void Write(Burraco.Logic.GameState gameState, ProtoBuf.ProtoWriter writer) {
        
        if (gameState.GetType() != typeof(Burraco.Logic.GameState)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.GameState), gameState.GetType());
        Burraco.Logic.GameMode gameMode = gameState.GameMode;
            // default(GameMode) is the member with underlying value 0, whichever member that is.
            // That value never reaches the wire, so field 1 appears only for the other modes.
            if(gameMode != default(Burraco.Logic.GameMode))
            {
                ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                Burraco.Logic.GameMode typedVal = (Burraco.Logic.GameMode)gameMode;
                // Members are mapped to wire numbers 0 to 4 by name, not by cast. A GameMode built
                // from an int outside those members reaches ThrowEnumException after the field-1
                // header is already written, so the output of a failed call is incomplete and
                // should be discarded.
                switch (typedVal)
                {
                    case Burraco.Logic.GameMode.ClassicBurraco:
                        ProtoWriter.WriteInt32((int)0, writer);
                        break;
                    case Burraco.Logic.GameMode.BurocoBurraco:
                        ProtoWriter.WriteInt32((int)1, writer);
                        break;
                    case Burraco.Logic.GameMode.BurocoBurracoPulito:
                        ProtoWriter.WriteInt32((int)2, writer);
                        break;
                    case Burraco.Logic.GameMode.BurocoBurracoScopaHonos:
                        ProtoWriter.WriteInt32((int)3, writer);
                        break;
                    case Burraco.Logic.GameMode.BurrachissimoHonos:
                        ProtoWriter.WriteInt32((int)4, writer);
                        break;
                    default:
                        ProtoWriter.ThrowEnumException(writer, typedVal);
                        break;
                }
                
            }
        // Mazzo and Scarti are nested messages (fields 2 and 3), each opened with StartSubItem.
        // StartSubItem receives the zone instance, and EndSubItem fills in the length prefix. A
        // null zone writes nothing, and the reader then leaves the GameState's own zone in place.
        Burraco.Logic.SimpleZone mazzo = gameState.Mazzo;
            if(mazzo != null)
            {
                ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(mazzo, writer);
                Write(mazzo, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        Burraco.Logic.SimpleZone scarti = gameState.Scarti;
            if(scarti != null)
            {
                ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(scarti, writer);
                Write(scarti, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        // Null array entries are skipped, so positions are not kept. For example, [A, null, B] is
        // written as two field-4 items and reads back as the two-element array [A, B]. An empty or
        // null array writes nothing.
        Burraco.Logic.SimpleZone[] pozzetti = gameState.Pozzetti;
            if(pozzetti != null)
            {
                for (int i = 0; i < pozzetti.Length; i++)
                {
                    if (pozzetti[i] != null)
                    {
                        // Each element gets its own field-4 header, with no packed length. The
                        // reader's TryReadFieldHeader loop relies on this to gather consecutive
                        // elements into one batch.
                        ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
                        SubItemToken token = ProtoWriter.StartSubItem(pozzetti[i], writer);
                        Write(pozzetti[i], writer);
                        ProtoWriter.EndSubItem(token, writer);
                    }
                }
            }
        Burraco.Logic.Team[] teams = gameState.Teams;
            if(teams != null)
            {
                for (int i = 0; i < teams.Length; i++)
                {
                    if (teams[i] != null)
                    {
                        ProtoWriter.WriteFieldHeader(5, WireType.String, writer);
                        SubItemToken token = ProtoWriter.StartSubItem(teams[i], writer);
                        Write(teams[i], writer);
                        ProtoWriter.EndSubItem(token, writer);
                    }
                }
            }
        // A CurrentPlayerId of 0 is omitted. After a round trip, a state whose current player is 0
        // keeps whatever value the receiving GameState already held. For 3, the bytes are header
        // 0x30 (field 6 shifted left 3, varint wire type 0) followed by 0x03.
        System.Int32 currentPlayerId = gameState.CurrentPlayerId;
        if (currentPlayerId != default(System.Int32))
            {
                ProtoWriter.WriteFieldHeader(6, WireType.Variant, writer);
                ProtoWriter.WriteInt32(currentPlayerId, writer);
                
            }
        // TurnPhase is handled like GameMode: a value equal to default(TurnPhase) is left out, and
        // the other members map by name to 0, 1 and 2. Anything else throws after the field-7
        // header is written.
        Burraco.Logic.TurnPhase turnPhase = gameState.TurnPhase;
        if (turnPhase != default(Burraco.Logic.TurnPhase))
            {
                ProtoWriter.WriteFieldHeader(7, WireType.Variant, writer);
                Burraco.Logic.TurnPhase typedVal = (Burraco.Logic.TurnPhase)turnPhase;
                switch (typedVal)
                {
                    case Burraco.Logic.TurnPhase.StartTurn:
                        ProtoWriter.WriteInt32((int)0, writer);
                        break;
                    case Burraco.Logic.TurnPhase.Draw:
                        ProtoWriter.WriteInt32((int)1, writer);
                        break;
                    case Burraco.Logic.TurnPhase.Play:
                        ProtoWriter.WriteInt32((int)2, writer);
                        break;
                    default:
                        ProtoWriter.ThrowEnumException(writer, typedVal);
                        break;
                }
                
            }
        System.Int32 startingPlayerId = gameState.StartingPlayerId;
        if (startingPlayerId != default(System.Int32))
            {
                ProtoWriter.WriteFieldHeader(8, WireType.Variant, writer);
                ProtoWriter.WriteInt32(startingPlayerId, writer);
                
            }
        // Only a true Finished is written. It is encoded as a varint 1 under field 9.
        System.Boolean finished = gameState.Finished;
        if (finished != default(System.Boolean))
            {
                ProtoWriter.WriteFieldHeader(9, WireType.Variant, writer);
                ProtoWriter.WriteBoolean(finished, writer);
                
            }
        System.Int32 winnerId = gameState.WinnerId;
        if (winnerId != default(System.Int32))
            {
                ProtoWriter.WriteFieldHeader(10, WireType.Variant, writer);
                ProtoWriter.WriteInt32(winnerId, writer);
                
            }
    }
    /// <summary>
    /// Merges the incoming fields into the given GameState, or into a new one created at the first
    /// field. Scalars and enums are overwritten, nested zones are merged into the existing objects,
    /// and arrays are extended. Reading into a state that already holds data therefore combines the
    /// old contents with the new ones rather than replacing them.
    /// </summary>
    static Burraco.Logic.GameState Read(Burraco.Logic.GameState gameState, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    // The raw wire int is cast straight to GameMode and matched by member. This
                    // agrees with the writer only while ClassicBurraco through BurrachissimoHonos have the
                    // underlying values 0 through 4, in that order.
                    Burraco.Logic.GameMode typedVal = ((Burraco.Logic.GameMode)reader.ReadInt32())
;
                    switch (typedVal)
                    {
                        case Burraco.Logic.GameMode.ClassicBurraco:
                        case Burraco.Logic.GameMode.BurocoBurraco:
                        case Burraco.Logic.GameMode.BurocoBurracoPulito:
                        case Burraco.Logic.GameMode.BurocoBurracoScopaHonos:
                        case Burraco.Logic.GameMode.BurrachissimoHonos:
                            gameState.GameMode = typedVal;
                            break;
                        default:
                            reader.ThrowEnumException(typeof(Burraco.Logic.GameMode), (int)typedVal);
                            break;
                    }
                    break;
                case 2:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    // The existing Mazzo is passed down, so Read(SimpleZone) appends the incoming
                    // cards to its Cards list instead of building a fresh zone. Read(SimpleZone)
                    // returns a zone in every case, and that zone is assigned back.
                    Burraco.Logic.SimpleZone mazzo = gameState.Mazzo;
                    
                    // StartSubItem reads the length prefix and limits the reader to that nested
                    // message. EndSubItem checks that the reader stopped exactly at its end. Each
                    // pair must therefore wrap exactly one nested Read.
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.SimpleZone subValue = Read(mazzo, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    if(subValue != null) gameState.Mazzo = subValue;
                    break;
                case 3:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    Burraco.Logic.SimpleZone scarti = gameState.Scarti;
                    
                    token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.SimpleZone subValue_0 = Read(scarti, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    if(subValue_0 != null) gameState.Scarti = subValue_0;
                    break;
                case 4:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    Burraco.Logic.SimpleZone[] pozzetti = gameState.Pozzetti;
                    // Elements are first gathered into a List, because the number of consecutive
                    // field-4 items is not known until a different header appears. They are then
                    // copied into a new array.
                    Burraco.Logic.SimpleZone[] newValue;System.Collections.Generic.List<Burraco.Logic.SimpleZone> newValueList = new System.Collections.Generic.List<Burraco.Logic.SimpleZone>();
                            int fieldNumber = reader.FieldNumber;
                            // The outer loop has already consumed the first element's header.
                            // TryReadFieldHeader consumes the next header only if it carries the
                            // same field number, and otherwise leaves it for the outer loop. If
                            // the elements are interleaved with other fields, this case runs once
                            // per group.
                            do {{
                                Burraco.Logic.SimpleZone newNewValue;
                                { 

                    token = ProtoReader.StartSubItem(reader);
                    // Each element is read from null, so every pozzetto is a new SimpleZone, even
                    // when the state already holds zones at those positions.
                    Burraco.Logic.SimpleZone subValue_2 = Read((Burraco.Logic.SimpleZone)null, reader);
                    Burraco.Logic.SimpleZone subValue_1 = subValue_2;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_1; }
                                newValueList.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            // Existing elements are kept and the new ones are appended after them.
                            // For example, a state holding 2 pozzetti that reads a group of 3 ends
                            // with an array of 5: the old 2 are copied to positions 0 and 1, and
                            // the new 3 to positions 2 through 4.
                            int oldSize;if(pozzetti == null) {{oldSize = 0;}} else {{oldSize = pozzetti.Length;}}
                            Burraco.Logic.SimpleZone[] arr = new Burraco.Logic.SimpleZone[oldSize + newValueList.Count];
                            if(oldSize != 0) {{pozzetti.CopyTo(arr, 0);}}
                            newValueList.CopyTo(arr, oldSize);
                            newValue = arr;
;
                    if(newValue != null) gameState.Pozzetti = newValue;
                    break;
                case 5:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    // Teams uses the same gather-then-concatenate pattern as Pozzetti. Reading 2
                    // teams into a state that already has 2 yields 4, so readers that expect a
                    // fixed team count should start from a GameState whose Teams is null or empty.
                    Burraco.Logic.Team[] teams = gameState.Teams;
                    Burraco.Logic.Team[] newValue_0;System.Collections.Generic.List<Burraco.Logic.Team> newValueList_0 = new System.Collections.Generic.List<Burraco.Logic.Team>();
                            int fieldNumber_0 = reader.FieldNumber;
                            do {{
                                Burraco.Logic.Team newNewValue;
                                { 

                    token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Team subValue_4 = Read((Burraco.Logic.Team)null, reader);
                    Burraco.Logic.Team subValue_3 = subValue_4;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_3; }
                                newValueList_0.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber_0));
                            int oldSize_0;if(teams == null) {{oldSize_0 = 0;}} else {{oldSize_0 = teams.Length;}}
                            Burraco.Logic.Team[] arr_0 = new Burraco.Logic.Team[oldSize_0 + newValueList_0.Count];
                            if(oldSize_0 != 0) {{teams.CopyTo(arr_0, 0);}}
                            newValueList_0.CopyTo(arr_0, oldSize_0);
                            newValue_0 = arr_0;
;
                    if(newValue_0 != null) gameState.Teams = newValue_0;
                    break;
                case 6:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    // The player id is stored as read, with no range check against the teams or
                    // players.
                    System.Int32 currentPlayerId = reader.ReadInt32()
;
                    gameState.CurrentPlayerId = currentPlayerId;
                    break;
                case 7:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    // Only StartTurn, Draw and Play are accepted, matched after casting the raw
                    // int. This agrees with the writer only while those members have the
                    // underlying values 0, 1 and 2 in that order. Any other number, such as 3,
                    // raises ThrowEnumException.
                    Burraco.Logic.TurnPhase typedVal_0 = ((Burraco.Logic.TurnPhase)reader.ReadInt32())
;
                    switch (typedVal_0)
                    {
                        case Burraco.Logic.TurnPhase.StartTurn:
                        case Burraco.Logic.TurnPhase.Draw:
                        case Burraco.Logic.TurnPhase.Play:
                            gameState.TurnPhase = typedVal_0;
                            break;
                        default:
                            reader.ThrowEnumException(typeof(Burraco.Logic.TurnPhase), (int)typedVal_0);
                            break;
                    }
                    break;
                case 8:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    System.Int32 startingPlayerId = reader.ReadInt32()
;
                    gameState.StartingPlayerId = startingPlayerId;
                    break;
                case 9:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    // ReadBoolean turns any nonzero varint into true, so Finished is true after
                    // any such value.
                    System.Boolean finished = reader.ReadBoolean()
;
                    gameState.Finished = finished;
                    break;
                case 10:
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    System.Int32 winnerId = reader.ReadInt32()
;
                    gameState.WinnerId = winnerId;
                    break;
                default:
                    // Unknown field numbers are skipped, so a message with fields beyond 10 still
                    // reads. The GameState is still created, so it can be returned.
                    if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
                    reader.SkipField();
                    break;
            }
        }
        // A GameState message with no fields (an all-default state) yields a new GameState rather
        // than null.
        if(gameState == null) { gameState = new Burraco.Logic.GameState(); ProtoReader.NoteObject(gameState, reader); }
        return gameState;
    }
    /// <summary>
    /// Encodes the concrete action as exactly one sub-message field, and the field number names the
    /// class: StartGame 1, Draw 2, PickUp 3, PickUpAndMakeRun 4, MakeRun 5, Discard 6. The tests
    /// run in that order, and the first match writes its field and returns. Each subtype writer
    /// then checks the exact type again.
    /// </summary>
    static void Write(Burraco.Logic.GameAction gameAction, ProtoBuf.ProtoWriter writer) {
        Burraco.Logic.StartGame obj = gameAction as Burraco.Logic.StartGame;
        if(obj != null) {
            ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
            // Null is passed instead of the instance. The same object is the one the caller has
            // just opened a sub-item for, so no second instance is handed to the writer for this
            // level. The wrapper only adds a field number around that object's own fields.
            SubItemToken token = ProtoWriter.StartSubItem(null, writer);
            Write(obj, writer);
            ProtoWriter.EndSubItem(token, writer);
            return;
        }
        Burraco.Logic.Draw obj0 = gameAction as Burraco.Logic.Draw;
        if(obj0 != null) {
            ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
            SubItemToken token0 = ProtoWriter.StartSubItem(null, writer);
            Write(obj0, writer);
            ProtoWriter.EndSubItem(token0, writer);
            return;
        }
        Burraco.Logic.PickUp obj1 = gameAction as Burraco.Logic.PickUp;
        if(obj1 != null) {
            ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
            SubItemToken token1 = ProtoWriter.StartSubItem(null, writer);
            Write(obj1, writer);
            ProtoWriter.EndSubItem(token1, writer);
            return;
        }
        Burraco.Logic.PickUpAndMakeRun obj2 = gameAction as Burraco.Logic.PickUpAndMakeRun;
        if(obj2 != null) {
            ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
            SubItemToken token2 = ProtoWriter.StartSubItem(null, writer);
            Write(obj2, writer);
            ProtoWriter.EndSubItem(token2, writer);
            return;
        }
        Burraco.Logic.MakeRun obj3 = gameAction as Burraco.Logic.MakeRun;
        if(obj3 != null) {
            ProtoWriter.WriteFieldHeader(5, WireType.String, writer);
            SubItemToken token3 = ProtoWriter.StartSubItem(null, writer);
            Write(obj3, writer);
            ProtoWriter.EndSubItem(token3, writer);
            return;
        }
        Burraco.Logic.Discard obj4 = gameAction as Burraco.Logic.Discard;
        if(obj4 != null) {
            ProtoWriter.WriteFieldHeader(6, WireType.String, writer);
            SubItemToken token4 = ProtoWriter.StartSubItem(null, writer);
            Write(obj4, writer);
            ProtoWriter.EndSubItem(token4, writer);
            return;
        }
        // An object whose type is exactly GameAction matches none of the tests and produces an
        // empty message. Any other class not listed above throws here, rather than being written
        // with nothing in it.
        if (gameAction.GetType() != typeof(Burraco.Logic.GameAction))
            ThrowUnexpectedSubtype(typeof(Burraco.Logic.GameAction), gameAction.GetType());
    }
    /// <summary>
    /// The wrapper field number picks the subtype, and its sub-message is read into an instance of
    /// that class. If several wrapper fields appear, each one is applied in turn, so the result has
    /// the class named by the last one. Unknown fields are skipped only once an action exists.
    /// </summary>
    static Burraco.Logic.GameAction Read(Burraco.Logic.GameAction gameAction, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    // If the existing action is of another class, a new instance of the class this
                    // field names is created. Merge then copies the old object's data onto it
                    // through the reader's model, so the subtype switches while earlier data is
                    // carried over. The new object is noted with the reader before the copy.
                    if(gameAction != null && !(gameAction is Burraco.Logic.StartGame)) { Burraco.Logic.StartGame startGame = new Burraco.Logic.StartGame(); ProtoReader.NoteObject(startGame, reader); gameAction = (Burraco.Logic.GameAction)ProtoReader.Merge(reader, gameAction, startGame); }
                    // When no action exists yet, this cast yields null, and Read(StartGame)
                    // creates the object. When an action does exist, the check above has already
                    // made it a StartGame, so the cast succeeds.
                    Burraco.Logic.StartGame subValue = (Burraco.Logic.StartGame)gameAction;
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.StartGame subValue_1 = Read(subValue, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    gameAction = subValue_1;
                    break;
                case 2:
                    if(gameAction != null && !(gameAction is Burraco.Logic.Draw)) { Burraco.Logic.Draw draw = new Burraco.Logic.Draw(); ProtoReader.NoteObject(draw, reader); gameAction = (Burraco.Logic.GameAction)ProtoReader.Merge(reader, gameAction, draw); }
                    Burraco.Logic.Draw subValue_2 = (Burraco.Logic.Draw)gameAction;
                    
                    token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Draw subValue_3 = Read(subValue_2, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    gameAction = subValue_3;
                    break;
                case 3:
                    if(gameAction != null && !(gameAction is Burraco.Logic.PickUp)) { Burraco.Logic.PickUp pickUp = new Burraco.Logic.PickUp(); ProtoReader.NoteObject(pickUp, reader); gameAction = (Burraco.Logic.GameAction)ProtoReader.Merge(reader, gameAction, pickUp); }
                    Burraco.Logic.PickUp subValue_4 = (Burraco.Logic.PickUp)gameAction;
                    
                    token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.PickUp subValue_5 = Read(subValue_4, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    gameAction = subValue_5;
                    break;
                case 4:
                    if(gameAction != null && !(gameAction is Burraco.Logic.PickUpAndMakeRun)) { Burraco.Logic.PickUpAndMakeRun pickUpAndMakeRun = new Burraco.Logic.PickUpAndMakeRun(); ProtoReader.NoteObject(pickUpAndMakeRun, reader); gameAction = (Burraco.Logic.GameAction)ProtoReader.Merge(reader, gameAction, pickUpAndMakeRun); }
                    Burraco.Logic.PickUpAndMakeRun subValue_6 = (Burraco.Logic.PickUpAndMakeRun)gameAction;
                    
                    token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.PickUpAndMakeRun subValue_7 = Read(subValue_6, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    gameAction = subValue_7;
                    break;
                case 5:
                    if(gameAction != null && !(gameAction is Burraco.Logic.MakeRun)) { Burraco.Logic.MakeRun makeRun = new Burraco.Logic.MakeRun(); ProtoReader.NoteObject(makeRun, reader); gameAction = (Burraco.Logic.GameAction)ProtoReader.Merge(reader, gameAction, makeRun); }
                    Burraco.Logic.MakeRun subValue_8 = (Burraco.Logic.MakeRun)gameAction;
                    
                    token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.MakeRun subValue_9 = Read(subValue_8, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    gameAction = subValue_9;
                    break;
                case 6:
                    if(gameAction != null && !(gameAction is Burraco.Logic.Discard)) { Burraco.Logic.Discard discard = new Burraco.Logic.Discard(); ProtoReader.NoteObject(discard, reader); gameAction = (Burraco.Logic.GameAction)ProtoReader.Merge(reader, gameAction, discard); }
                    Burraco.Logic.Discard subValue_10 = (Burraco.Logic.Discard)gameAction;
                    
                    token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Discard subValue_11 = Read(subValue_10, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    gameAction = subValue_11;
                    break;
                default:
                    // With no action yet, there is no object to attach an unknown field to.
                    // GameAction itself is never constructed here, so the model is asked to raise
                    // its cannot-create error instead.
                    if (gameAction == null) ThrowCannotCreateInstance(typeof(Burraco.Logic.GameAction));
                    reader.SkipField();
                    break;
            }
        }
        // An empty message read into null fails the same way. A caller that passes an existing
        // action gets it back unchanged.
        if(gameAction == null) ThrowCannotCreateInstance(typeof(Burraco.Logic.GameAction));
        return gameAction;
    }
    /// <summary>
    /// Writes PlayerId as field 1 only when it is not 0, and the selected card as field 2 only when
    /// it is set. Body example: PlayerId 1 with a card whose Id is 5 gives 0x08 0x01, then 0x12,
    /// the length 0x02, and 0x08 0x05.
    /// </summary>
    static void Write(Burraco.Logic.Discard discard, ProtoBuf.ProtoWriter writer) {
        
        if (discard.GetType() != typeof(Burraco.Logic.Discard)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.Discard), discard.GetType());
        System.Int32 playerId = discard.PlayerId;
        if (playerId != default(System.Int32))
            {
                ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                ProtoWriter.WriteInt32(playerId, writer);
                
            }
        Burraco.Logic.Card selectedCard = discard.SelectedCard;
            if(selectedCard != null)
            {
                ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(selectedCard, writer);
                Write(selectedCard, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
    }
    /// <summary>
    /// Reading a card merges into the discard's existing SelectedCard, if any, because Read(Card)
    /// reuses a passed-in card. A message without field 2 leaves SelectedCard as constructed.
    /// </summary>
    static Burraco.Logic.Discard Read(Burraco.Logic.Discard discard, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(discard == null) { discard = new Burraco.Logic.Discard(); ProtoReader.NoteObject(discard, reader); }
                    System.Int32 playerId = reader.ReadInt32()
;
                    discard.PlayerId = playerId;
                    break;
                case 2:
                    if(discard == null) { discard = new Burraco.Logic.Discard(); ProtoReader.NoteObject(discard, reader); }
                    Burraco.Logic.Card selectedCard = discard.SelectedCard;
                    
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Card subValue = Read(selectedCard, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    if(subValue != null) discard.SelectedCard = subValue;
                    break;
                default:
                    if(discard == null) { discard = new Burraco.Logic.Discard(); ProtoReader.NoteObject(discard, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(discard == null) { discard = new Burraco.Logic.Discard(); ProtoReader.NoteObject(discard, reader); }
        return discard;
    }
    /// <summary>
    /// Every card in SelectedCards becomes its own field-2 sub-message, in list order, so the order
    /// is preserved on reading. AttachTo is written as field 3 only when it is set.
    /// </summary>
    static void Write(Burraco.Logic.MakeRun makeRun, ProtoBuf.ProtoWriter writer) {
        
        if (makeRun.GetType() != typeof(Burraco.Logic.MakeRun)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.MakeRun), makeRun.GetType());
        System.Int32 playerId = makeRun.PlayerId;
        if (playerId != default(System.Int32))
            {
                ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                ProtoWriter.WriteInt32(playerId, writer);
                
            }
        System.Collections.Generic.IList<Burraco.Logic.Card> selectedCards = makeRun.SelectedCards;
            if(selectedCards != null)
            {
                foreach (Burraco.Logic.Card subItem in (System.Collections.Generic.IList<Burraco.Logic.Card>)selectedCards)
                {
                    ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                    SubItemToken token = ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    ProtoWriter.EndSubItem(token, writer);
                }
            }
        Burraco.Logic.RunId attachTo = makeRun.AttachTo;
            if(attachTo != null)
            {
                ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(attachTo, writer);
                Write(attachTo, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
    }
    /// <summary>
    /// Merges fields into the given MakeRun or a new one. Cards read from field 2 are added to the
    /// existing SelectedCards list when there is one, and AttachTo is merged into any existing
    /// RunId.
    /// </summary>
    static Burraco.Logic.MakeRun Read(Burraco.Logic.MakeRun makeRun, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(makeRun == null) { makeRun = new Burraco.Logic.MakeRun(); ProtoReader.NoteObject(makeRun, reader); }
                    System.Int32 playerId = reader.ReadInt32()
;
                    makeRun.PlayerId = playerId;
                    break;
                case 2:
                    if(makeRun == null) { makeRun = new Burraco.Logic.MakeRun(); ProtoReader.NoteObject(makeRun, reader); }
                    System.Collections.Generic.IList<Burraco.Logic.Card> selectedCards = makeRun.SelectedCards;
                    // The list reference from the getter is saved in newValue before a null list
                    // is replaced. After the loop, the comparison tells whether the items went
                    // into the object's own list or into a new one that still has to be assigned.
                    System.Collections.Generic.IList<Burraco.Logic.Card> newValue = selectedCards;if (selectedCards == null) {selectedCards = new System.Collections.Generic.List<Burraco.Logic.Card>();} 
                            int fieldNumber = reader.FieldNumber;
                            do {{
                                Burraco.Logic.Card newNewValue;
                                { 

                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Card subValue = Read((Burraco.Logic.Card)null, reader);
                    Burraco.Logic.Card subValue_0 = subValue;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_0; }
                                selectedCards.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            // If the same list object was extended in place, newValue becomes null
                            // and the setter is not called. If SelectedCards was null, the new
                            // List is assigned. For example, an existing list of 2 cards plus 3
                            // read cards leaves that same list holding 5.
                            if(newValue == selectedCards) {{newValue = null;}} else {{newValue = selectedCards;}}
;
                    if(newValue != null) makeRun.SelectedCards = newValue;
                    break;
                case 3:
                    if(makeRun == null) { makeRun = new Burraco.Logic.MakeRun(); ProtoReader.NoteObject(makeRun, reader); }
                    Burraco.Logic.RunId attachTo = makeRun.AttachTo;
                    
                    SubItemToken token_0 = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.RunId subValue_1 = Read(attachTo, reader);
                    ProtoReader.EndSubItem(token_0, reader);
                    ;
                    if(subValue_1 != null) makeRun.AttachTo = subValue_1;
                    break;
                default:
                    if(makeRun == null) { makeRun = new Burraco.Logic.MakeRun(); ProtoReader.NoteObject(makeRun, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(makeRun == null) { makeRun = new Burraco.Logic.MakeRun(); ProtoReader.NoteObject(makeRun, reader); }
        return makeRun;
    }
    /// <summary>
    /// The body layout matches MakeRun exactly (PlayerId 1, cards 2, AttachTo 3). Inside a
    /// GameAction, the two classes are told apart only by the wrapper field number, 4 or 5, so
    /// changing one body layout without the other breaks that symmetry.
    /// </summary>
    static void Write(Burraco.Logic.PickUpAndMakeRun pickUpAndMakeRun, ProtoBuf.ProtoWriter writer) {
        
        if (pickUpAndMakeRun.GetType() != typeof(Burraco.Logic.PickUpAndMakeRun)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.PickUpAndMakeRun), pickUpAndMakeRun.GetType());
        System.Int32 playerId = pickUpAndMakeRun.PlayerId;
        if (playerId != default(System.Int32))
            {
                ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                ProtoWriter.WriteInt32(playerId, writer);
                
            }
        System.Collections.Generic.IList<Burraco.Logic.Card> selectedCards = pickUpAndMakeRun.SelectedCards;
            if(selectedCards != null)
            {
                foreach (Burraco.Logic.Card subItem in (System.Collections.Generic.IList<Burraco.Logic.Card>)selectedCards)
                {
                    ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                    SubItemToken token = ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    ProtoWriter.EndSubItem(token, writer);
                }
            }
        Burraco.Logic.RunId attachTo = pickUpAndMakeRun.AttachTo;
            if(attachTo != null)
            {
                ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(attachTo, writer);
                Write(attachTo, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
    }
    /// <summary>
    /// Mirrors Read(MakeRun) field for field. Cards are appended to an existing SelectedCards list
    /// or placed in a new List, and AttachTo is merged into any existing RunId.
    /// </summary>
    static Burraco.Logic.PickUpAndMakeRun Read(Burraco.Logic.PickUpAndMakeRun pickUpAndMakeRun, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(pickUpAndMakeRun == null) { pickUpAndMakeRun = new Burraco.Logic.PickUpAndMakeRun(); ProtoReader.NoteObject(pickUpAndMakeRun, reader); }
                    System.Int32 playerId = reader.ReadInt32()
;
                    pickUpAndMakeRun.PlayerId = playerId;
                    break;
                case 2:
                    if(pickUpAndMakeRun == null) { pickUpAndMakeRun = new Burraco.Logic.PickUpAndMakeRun(); ProtoReader.NoteObject(pickUpAndMakeRun, reader); }
                    System.Collections.Generic.IList<Burraco.Logic.Card> selectedCards = pickUpAndMakeRun.SelectedCards;
                    // As in Read(MakeRun), the original reference is saved before a null list is
                    // replaced, so the later comparison can decide whether the setter must be
                    // called.
                    System.Collections.Generic.IList<Burraco.Logic.Card> newValue = selectedCards;if (selectedCards == null) {selectedCards = new System.Collections.Generic.List<Burraco.Logic.Card>();} 
                            int fieldNumber = reader.FieldNumber;
                            do {{
                                Burraco.Logic.Card newNewValue;
                                { 

                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Card subValue = Read((Burraco.Logic.Card)null, reader);
                    Burraco.Logic.Card subValue_0 = subValue;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_0; }
                                selectedCards.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            if(newValue == selectedCards) {{newValue = null;}} else {{newValue = selectedCards;}}
;
                    if(newValue != null) pickUpAndMakeRun.SelectedCards = newValue;
                    break;
                case 3:
                    if(pickUpAndMakeRun == null) { pickUpAndMakeRun = new Burraco.Logic.PickUpAndMakeRun(); ProtoReader.NoteObject(pickUpAndMakeRun, reader); }
                    Burraco.Logic.RunId attachTo = pickUpAndMakeRun.AttachTo;
                    
                    SubItemToken token_0 = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.RunId subValue_1 = Read(attachTo, reader);
                    ProtoReader.EndSubItem(token_0, reader);
                    ;
                    if(subValue_1 != null) pickUpAndMakeRun.AttachTo = subValue_1;
                    break;
                default:
                    if(pickUpAndMakeRun == null) { pickUpAndMakeRun = new Burraco.Logic.PickUpAndMakeRun(); ProtoReader.NoteObject(pickUpAndMakeRun, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(pickUpAndMakeRun == null) { pickUpAndMakeRun = new Burraco.Logic.PickUpAndMakeRun(); ProtoReader.NoteObject(pickUpAndMakeRun, reader); }
        return pickUpAndMakeRun;
    }
    /// <summary>
    /// PickUp, Draw and StartGame each carry only PlayerId, written as field 1 when it is not 0.
    /// Their bodies are therefore byte-identical. For example, PlayerId 2 gives 0x08 0x02, and
    /// PlayerId 0 gives an empty body. Only the GameAction wrapper numbers 3, 2 and 1 separate
    /// them.
    /// </summary>
    static void Write(Burraco.Logic.PickUp pickUp, ProtoBuf.ProtoWriter writer) {
        
        if (pickUp.GetType() != typeof(Burraco.Logic.PickUp)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.PickUp), pickUp.GetType());
        System.Int32 playerId = pickUp.PlayerId;
        if (playerId != default(System.Int32))
            {
                ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                ProtoWriter.WriteInt32(playerId, writer);
                
            }
    }
    /// <summary>
    /// Only field 1 sets anything. An empty body, which is what PlayerId 0 produces, still yields a
    /// PickUp, with PlayerId left at its constructed value.
    /// </summary>
    static Burraco.Logic.PickUp Read(Burraco.Logic.PickUp pickUp, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(pickUp == null) { pickUp = new Burraco.Logic.PickUp(); ProtoReader.NoteObject(pickUp, reader); }
                    System.Int32 playerId = reader.ReadInt32()
;
                    pickUp.PlayerId = playerId;
                    break;
                default:
                    if(pickUp == null) { pickUp = new Burraco.Logic.PickUp(); ProtoReader.NoteObject(pickUp, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(pickUp == null) { pickUp = new Burraco.Logic.PickUp(); ProtoReader.NoteObject(pickUp, reader); }
        return pickUp;
    }
    /// <summary>
    /// The same layout as PickUp, with the Draw class checked by exact type. A class derived from
    /// Draw would pass the wrapper's "as Draw" test and then throw here.
    /// </summary>
    static void Write(Burraco.Logic.Draw draw, ProtoBuf.ProtoWriter writer) {
        
        if (draw.GetType() != typeof(Burraco.Logic.Draw)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.Draw), draw.GetType());
        System.Int32 playerId = draw.PlayerId;
        if (playerId != default(System.Int32))
            {
                ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                ProtoWriter.WriteInt32(playerId, writer);
                
            }
    }
    /// <summary>
    /// Rebuilds a Draw from field 1. Other field numbers are skipped, and an empty body gives a
    /// fresh Draw.
    /// </summary>
    static Burraco.Logic.Draw Read(Burraco.Logic.Draw draw, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(draw == null) { draw = new Burraco.Logic.Draw(); ProtoReader.NoteObject(draw, reader); }
                    System.Int32 playerId = reader.ReadInt32()
;
                    draw.PlayerId = playerId;
                    break;
                default:
                    if(draw == null) { draw = new Burraco.Logic.Draw(); ProtoReader.NoteObject(draw, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(draw == null) { draw = new Burraco.Logic.Draw(); ProtoReader.NoteObject(draw, reader); }
        return draw;
    }
    /// <summary>
    /// The same single optional PlayerId field as PickUp and Draw. It is reached through wrapper
    /// field 1, the first of the six tests in Write(GameAction).
    /// </summary>
    static void Write(Burraco.Logic.StartGame startGame, ProtoBuf.ProtoWriter writer) {
        
        if (startGame.GetType() != typeof(Burraco.Logic.StartGame)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.StartGame), startGame.GetType());
        System.Int32 playerId = startGame.PlayerId;
        if (playerId != default(System.Int32))
            {
                ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                ProtoWriter.WriteInt32(playerId, writer);
                
            }
    }
    /// <summary>
    /// Rebuilds a StartGame from field 1. Any other field is skipped, and an empty body gives a
    /// fresh StartGame.
    /// </summary>
    static Burraco.Logic.StartGame Read(Burraco.Logic.StartGame startGame, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(startGame == null) { startGame = new Burraco.Logic.StartGame(); ProtoReader.NoteObject(startGame, reader); }
                    System.Int32 playerId = reader.ReadInt32()
;
                    startGame.PlayerId = playerId;
                    break;
                default:
                    if(startGame == null) { startGame = new Burraco.Logic.StartGame(); ProtoReader.NoteObject(startGame, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(startGame == null) { startGame = new Burraco.Logic.StartGame(); ProtoReader.NoteObject(startGame, reader); }
        return startGame;
    }
    /// <summary>
    /// Writes the initializer as field 1, then every action as a separate field-2 sub-message in
    /// list order. Reading preserves that order, so the sequence in Actions survives a round trip.
    /// </summary>
    static void Write(Burraco.Logic.GameReplay gameReplay, ProtoBuf.ProtoWriter writer) {
        
        if (gameReplay.GetType() != typeof(Burraco.Logic.GameReplay)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.GameReplay), gameReplay.GetType());
        Burraco.Logic.GameInitializer gameInitializer = gameReplay.GameInitializer;
            if(gameInitializer != null)
            {
                ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(gameInitializer, writer);
                Write(gameInitializer, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        System.Collections.Generic.List<Burraco.Logic.GameAction> actions = gameReplay.Actions;
            if(actions != null)
            {
                // Each element goes through Write(GameAction), so the concrete class of every
                // recorded action is kept by its wrapper field number, not only the shared base
                // data.
                foreach (Burraco.Logic.GameAction subItem in (System.Collections.Generic.List<Burraco.Logic.GameAction>)actions)
                {
                    ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                    SubItemToken token = ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    ProtoWriter.EndSubItem(token, writer);
                }
            }
    }
    /// <summary>
    /// Merges into the given replay or a new one. The initializer is merged into any existing
    /// GameInitializer, and actions are appended to an existing Actions list, or placed in a new
    /// List that is then assigned.
    /// </summary>
    static Burraco.Logic.GameReplay Read(Burraco.Logic.GameReplay gameReplay, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(gameReplay == null) { gameReplay = new Burraco.Logic.GameReplay(); ProtoReader.NoteObject(gameReplay, reader); }
                    Burraco.Logic.GameInitializer gameInitializer = gameReplay.GameInitializer;
                    
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.GameInitializer subValue = Read(gameInitializer, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    if(subValue != null) gameReplay.GameInitializer = subValue;
                    break;
                case 2:
                    if(gameReplay == null) { gameReplay = new Burraco.Logic.GameReplay(); ProtoReader.NoteObject(gameReplay, reader); }
                    System.Collections.Generic.List<Burraco.Logic.GameAction> actions = gameReplay.Actions;
                    System.Collections.Generic.List<Burraco.Logic.GameAction> newValue = actions;if (actions == null) {actions = new System.Collections.Generic.List<Burraco.Logic.GameAction>();} 
                            int fieldNumber = reader.FieldNumber;
                            do {{
                                Burraco.Logic.GameAction newNewValue;
                                { 

                    token = ProtoReader.StartSubItem(reader);
                    // Each action is read from null, so Read(GameAction) chooses its class purely
                    // from the wrapper field number in the bytes.
                    Burraco.Logic.GameAction subValue_0 = Read((Burraco.Logic.GameAction)null, reader);
                    Burraco.Logic.GameAction subValue_1 = subValue_0;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_1; }
                                actions.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            // The setter runs only when a new list was created. Otherwise the
                            // existing Actions list has already grown in place.
                            if(newValue == actions) {{newValue = null;}} else {{newValue = actions;}}
;
                    if(newValue != null) gameReplay.Actions = newValue;
                    break;
                default:
                    if(gameReplay == null) { gameReplay = new Burraco.Logic.GameReplay(); ProtoReader.NoteObject(gameReplay, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(gameReplay == null) { gameReplay = new Burraco.Logic.GameReplay(); ProtoReader.NoteObject(gameReplay, reader); }
        return gameReplay;
    }
    /// <summary>
    /// Writes matchMode as field 1, except when it equals default(MatchMode), and each
    /// GameFinalScore as a field-2 sub-message in list order. A null scores list writes nothing.
    /// </summary>
    static void Write(Burraco.Logic.MatchState matchState, ProtoBuf.ProtoWriter writer) {
        
        if (matchState.GetType() != typeof(Burraco.Logic.MatchState)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.MatchState), matchState.GetType());
        Burraco.Logic.MatchMode matchMode1 = matchState.matchMode;
            if(matchMode1 != default(Burraco.Logic.MatchMode))
            {
                ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                Burraco.Logic.MatchMode typedVal = (Burraco.Logic.MatchMode)matchMode1;
                // Single, BestOf3 and BestOf5 map by name to 0, 1 and 2. Any other value throws
                // after the field-1 header is written.
                switch (typedVal)
                {
                    case Burraco.Logic.MatchMode.Single:
                        ProtoWriter.WriteInt32((int)0, writer);
                        break;
                    case Burraco.Logic.MatchMode.BestOf3:
                        ProtoWriter.WriteInt32((int)1, writer);
                        break;
                    case Burraco.Logic.MatchMode.BestOf5:
                        ProtoWriter.WriteInt32((int)2, writer);
                        break;
                    default:
                        ProtoWriter.ThrowEnumException(writer, typedVal);
                        break;
                }
                
            }
        System.Collections.Generic.List<Burraco.Logic.GameFinalScore> scores = matchState.scores;
            if(scores != null)
            {
                foreach (Burraco.Logic.GameFinalScore subItem in (System.Collections.Generic.List<Burraco.Logic.GameFinalScore>)scores)
                {
                    ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                    SubItemToken token = ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    ProtoWriter.EndSubItem(token, writer);
                }
            }
    }
    /// <summary>
    /// Merges into the given MatchState or a new one. Scores are appended to an existing list, and
    /// the mode is overwritten each time field 1 appears.
    /// </summary>
    static Burraco.Logic.MatchState Read(Burraco.Logic.MatchState matchState, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(matchState == null) { matchState = new Burraco.Logic.MatchState(); ProtoReader.NoteObject(matchState, reader); }
                    // Values are accepted only if the cast int names Single, BestOf3 or BestOf5.
                    // This matches the writer's numbering only while those members have underlying
                    // values 0 to 2 in that order.
                    Burraco.Logic.MatchMode typedVal = ((Burraco.Logic.MatchMode)reader.ReadInt32())
;
                    switch (typedVal)
                    {
                        case Burraco.Logic.MatchMode.Single:
                        case Burraco.Logic.MatchMode.BestOf3:
                        case Burraco.Logic.MatchMode.BestOf5:
                            matchState.matchMode = typedVal;
                            break;
                        default:
                            reader.ThrowEnumException(typeof(Burraco.Logic.MatchMode), (int)typedVal);
                            break;
                    }
                    break;
                case 2:
                    if(matchState == null) { matchState = new Burraco.Logic.MatchState(); ProtoReader.NoteObject(matchState, reader); }
                    System.Collections.Generic.List<Burraco.Logic.GameFinalScore> scores = matchState.scores;
                    System.Collections.Generic.List<Burraco.Logic.GameFinalScore> newValue = scores;if (scores == null) {scores = new System.Collections.Generic.List<Burraco.Logic.GameFinalScore>();} 
                            int fieldNumber = reader.FieldNumber;
                            do {{
                                Burraco.Logic.GameFinalScore newNewValue;
                                { 

                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.GameFinalScore subValue = Read((Burraco.Logic.GameFinalScore)null, reader);
                    Burraco.Logic.GameFinalScore subValue_0 = subValue;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_0; }
                                scores.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            if(newValue == scores) {{newValue = null;}} else {{newValue = scores;}}
;
                    if(newValue != null) matchState.scores = newValue;
                    break;
                default:
                    if(matchState == null) { matchState = new Burraco.Logic.MatchState(); ProtoReader.NoteObject(matchState, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(matchState == null) { matchState = new Burraco.Logic.MatchState(); ProtoReader.NoteObject(matchState, reader); }
        return matchState;
    }
    /// <summary>
    /// Produces the same bytes as the Card writer: a single Id field, always present. A card
    /// written under key 6 therefore reads correctly under key 11, and the reverse holds too.
    /// </summary>
    static void Write(Burraco.Logic.SerializedCard serializedCard, ProtoBuf.ProtoWriter writer) {
        
        if (serializedCard.GetType() != typeof(Burraco.Logic.SerializedCard)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.SerializedCard), serializedCard.GetType());
        System.Int32 val = serializedCard.Id;
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt32(val, writer);
    }
    /// <summary>
    /// Identical to Read(Card) except for the declared type, so an existing SerializedCard is
    /// updated in place and null produces a new one.
    /// </summary>
    static Burraco.Logic.SerializedCard Read(Burraco.Logic.SerializedCard serializedCard, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(serializedCard == null) { serializedCard = new Burraco.Logic.SerializedCard(); ProtoReader.NoteObject(serializedCard, reader); }
                    System.Int32 typedVal = reader.ReadInt32();
                    serializedCard.Id = typedVal;
                    break;
                default:
                    if(serializedCard == null) { serializedCard = new Burraco.Logic.SerializedCard(); ProtoReader.NoteObject(serializedCard, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(serializedCard == null) { serializedCard = new Burraco.Logic.SerializedCard(); ProtoReader.NoteObject(serializedCard, reader); }
        return serializedCard;
    }
    /// <summary>
    /// Used when a GameMode is the top-level value. Unlike the GameState member, this path writes
    /// every valid mode, including the one with underlying value 0. ClassicBurraco becomes header
    /// 0x08 and value 0x00.
    /// </summary>
    static void Write(Burraco.Logic.GameMode gameMode, ProtoBuf.ProtoWriter writer) {
        
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                Burraco.Logic.GameMode typedVal = (Burraco.Logic.GameMode)gameMode;
                switch (typedVal)
                {
                    case Burraco.Logic.GameMode.ClassicBurraco:
                        ProtoWriter.WriteInt32((int)0, writer);
                        break;
                    case Burraco.Logic.GameMode.BurocoBurraco:
                        ProtoWriter.WriteInt32((int)1, writer);
                        break;
                    case Burraco.Logic.GameMode.BurocoBurracoPulito:
                        ProtoWriter.WriteInt32((int)2, writer);
                        break;
                    case Burraco.Logic.GameMode.BurocoBurracoScopaHonos:
                        ProtoWriter.WriteInt32((int)3, writer);
                        break;
                    case Burraco.Logic.GameMode.BurrachissimoHonos:
                        ProtoWriter.WriteInt32((int)4, writer);
                        break;
                    default:
                        ProtoWriter.ThrowEnumException(writer, typedVal);
                        break;
                }
    }
    /// <summary>
    /// Reads one varint and picks the member by explicit number. The incoming gameMode argument is
    /// not consulted, so the result depends only on the wire.
    /// </summary>
    static Burraco.Logic.GameMode Read(Burraco.Logic.GameMode gameMode, ProtoBuf.ProtoReader reader) {
        Burraco.Logic.GameMode result = default(Burraco.Logic.GameMode);
        int value = reader.ReadInt32();
        // The explicit cases make this path independent of the enum's underlying values. Any
        // number outside 0 to 4, for example 7, goes to ThrowEnumException.
        switch (value)
        {
            case (int)0:
                result = Burraco.Logic.GameMode.ClassicBurraco;
                break;
            case (int)1:
                result = Burraco.Logic.GameMode.BurocoBurraco;
                break;
            case (int)2:
                result = Burraco.Logic.GameMode.BurocoBurracoPulito;
                break;
            case (int)3:
                result = Burraco.Logic.GameMode.BurocoBurracoScopaHonos;
                break;
            case (int)4:
                result = Burraco.Logic.GameMode.BurrachissimoHonos;
                break;
            default:
                reader.ThrowEnumException(typeof(Burraco.Logic.GameMode), value);
                break;
        }
        return result;
    }
    /// <summary>
    /// Every card becomes its own field-1 sub-message, in list order. An empty or null Cards list
    /// writes nothing, and the zone reads back with whatever Cards its constructor sets.
    /// </summary>
    static void Write(Burraco.Logic.SimpleZone simpleZone, ProtoBuf.ProtoWriter writer) {
        
        if (simpleZone.GetType() != typeof(Burraco.Logic.SimpleZone)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.SimpleZone), simpleZone.GetType());
        System.Collections.Generic.List<Burraco.Logic.Card> cards = simpleZone.Cards;
            if(cards != null)
            {
                foreach (Burraco.Logic.Card subItem in (System.Collections.Generic.List<Burraco.Logic.Card>)cards)
                {
                    ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                    SubItemToken token = ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    ProtoWriter.EndSubItem(token, writer);
                }
            }
    }
    /// <summary>
    /// Cards are appended to the zone's existing Cards list when there is one. Passing an existing
    /// zone, as the GameState and Player readers do, therefore extends it instead of replacing it.
    /// </summary>
    static Burraco.Logic.SimpleZone Read(Burraco.Logic.SimpleZone simpleZone, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(simpleZone == null) { simpleZone = new Burraco.Logic.SimpleZone(); ProtoReader.NoteObject(simpleZone, reader); }
                    System.Collections.Generic.List<Burraco.Logic.Card> cards = simpleZone.Cards;
                    // The original reference is kept in newValue, and cards is replaced only when
                    // it was null. This lets the comparison after the loop decide whether to
                    // assign.
                    System.Collections.Generic.List<Burraco.Logic.Card> newValue = cards;if (cards == null) {cards = new System.Collections.Generic.List<Burraco.Logic.Card>();} 
                            int fieldNumber = reader.FieldNumber;
                            do {{
                                Burraco.Logic.Card newNewValue;
                                { 

                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Card subValue = Read((Burraco.Logic.Card)null, reader);
                    Burraco.Logic.Card subValue_0 = subValue;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_0; }
                                cards.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            // An existing list that was extended in place is not reassigned. A
                            // zone that had no list gets the new List. For example, 10 existing
                            // cards plus 4 read leaves the same list with 14.
                            if(newValue == cards) {{newValue = null;}} else {{newValue = cards;}}
                            if(newValue != null) simpleZone.Cards = newValue;
                    break;
                default:
                    if(simpleZone == null) { simpleZone = new Burraco.Logic.SimpleZone(); ProtoReader.NoteObject(simpleZone, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(simpleZone == null) { simpleZone = new Burraco.Logic.SimpleZone(); ProtoReader.NoteObject(simpleZone, reader); }
        return simpleZone;
    }
    /// <summary>
    /// Writes the team's melds as field 1 when present, each non-null player as field 2, and
    /// PozzettoPreso as field 3. PozzettoPreso is written even when false, so the reader always
    /// overwrites it.
    /// </summary>
    static void Write(Burraco.Logic.Team team, ProtoBuf.ProtoWriter writer) {
        
        if (team.GetType() != typeof(Burraco.Logic.Team)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.Team), team.GetType());
        Burraco.Logic.RunZone giochi = team.Giochi;
            if(giochi != null)
            {
                ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(giochi, writer);
                Write(giochi, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        // Null player slots are skipped, so [P0, null, P2] reads back as a two-element array and
        // positions shift.
        Burraco.Logic.Player[] players = team.Players;
            if(players != null)
            {
                for (int i = 0; i < players.Length; i++)
                {
                    if (players[i] != null)
                    {
                        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                        SubItemToken token = ProtoWriter.StartSubItem(players[i], writer);
                        Write(players[i], writer);
                        ProtoWriter.EndSubItem(token, writer);
                    }
                }
            }
        System.Boolean pozzettoPreso = team.PozzettoPreso;
        
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
        ProtoWriter.WriteBoolean(pozzettoPreso, writer);
    }
    /// <summary>
    /// Merges into the given team or a new one. Giochi is merged into any existing RunZone, Players
    /// is extended, and PozzettoPreso is overwritten.
    /// </summary>
    static Burraco.Logic.Team Read(Burraco.Logic.Team team, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(team == null) { team = new Burraco.Logic.Team(); ProtoReader.NoteObject(team, reader); }
                    Burraco.Logic.RunZone giochi = team.Giochi;
                    
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.RunZone subValue = Read(giochi, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    if(subValue != null) team.Giochi = subValue;
                    break;
                case 2:
                    if(team == null) { team = new Burraco.Logic.Team(); ProtoReader.NoteObject(team, reader); }
                    Burraco.Logic.Player[] players = team.Players;
                    Burraco.Logic.Player[] newValue;System.Collections.Generic.List<Burraco.Logic.Player> newValueList = new System.Collections.Generic.List<Burraco.Logic.Player>();
                            int fieldNumber = reader.FieldNumber;
                            do {{
                                Burraco.Logic.Player newNewValue;
                                { 

                    token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Player subValue_2 = Read((Burraco.Logic.Player)null, reader);
                    Burraco.Logic.Player subValue_1 = subValue_2;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_1; }
                                newValueList.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            // Existing players are kept and the new ones follow them. A team with
                            // 1 player that reads 2 more ends with 3, so a fresh Team whose
                            // Players is null yields exactly the players in the message.
                            int oldSize;if(players == null) {{oldSize = 0;}} else {{oldSize = players.Length;}}
                            Burraco.Logic.Player[] arr = new Burraco.Logic.Player[oldSize + newValueList.Count];
                            if(oldSize != 0) {{players.CopyTo(arr, 0);}}
                            newValueList.CopyTo(arr, oldSize);
                            newValue = arr;
;
                    if(newValue != null) team.Players = newValue;
                    break;
                case 3:
                    if(team == null) { team = new Burraco.Logic.Team(); ProtoReader.NoteObject(team, reader); }
                    System.Boolean pozzettoPreso = reader.ReadBoolean();
                team.PozzettoPreso = pozzettoPreso;
                break;
                default:
                    if(team == null) { team = new Burraco.Logic.Team(); ProtoReader.NoteObject(team, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(team == null) { team = new Burraco.Logic.Team(); ProtoReader.NoteObject(team, reader); }
        return team;
    }
    /// <summary>
    /// The top-level TurnPhase writer. Every valid phase is written, including the one with
    /// underlying value 0, under field 1, with StartTurn 0, Draw 1 and Play 2.
    /// </summary>
    static void Write(Burraco.Logic.TurnPhase turnPhase, ProtoBuf.ProtoWriter writer) {
        
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                Burraco.Logic.TurnPhase typedVal = (Burraco.Logic.TurnPhase)turnPhase;
                switch (typedVal)
                {
                    case Burraco.Logic.TurnPhase.StartTurn:
                        ProtoWriter.WriteInt32((int)0, writer);
                        break;
                    case Burraco.Logic.TurnPhase.Draw:
                        ProtoWriter.WriteInt32((int)1, writer);
                        break;
                    case Burraco.Logic.TurnPhase.Play:
                        ProtoWriter.WriteInt32((int)2, writer);
                        break;
                    default:
                        ProtoWriter.ThrowEnumException(writer, typedVal);
                        break;
                }
    }
    /// <summary>
    /// Maps 0, 1 and 2 back by explicit number, ignoring the incoming turnPhase. Any other number
    /// throws through ThrowEnumException.
    /// </summary>
    static Burraco.Logic.TurnPhase Read(Burraco.Logic.TurnPhase turnPhase, ProtoBuf.ProtoReader reader) {
        Burraco.Logic.TurnPhase result = default(Burraco.Logic.TurnPhase);
        int value = reader.ReadInt32();
        switch (value)
        {
            case (int)0:
                result = Burraco.Logic.TurnPhase.StartTurn;
                break;
            case (int)1:
                result = Burraco.Logic.TurnPhase.Draw;
                break;
            case (int)2:
                result = Burraco.Logic.TurnPhase.Play;
                break;
            default:
                reader.ThrowEnumException(typeof(Burraco.Logic.TurnPhase), value);
                break;
        }
        return result;
    }
    /// <summary>
    /// Value is always written as field 1, so a RunId of 0 still produces a two-byte body (0x08
    /// 0x00) instead of an empty one.
    /// </summary>
    static void Write(Burraco.Logic.RunId runId, ProtoBuf.ProtoWriter writer) {
        
        if (runId.GetType() != typeof(Burraco.Logic.RunId)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.RunId), runId.GetType());
        System.Int32 val = runId.Value;
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt32(val, writer);
    }
    /// <summary>
    /// Updates an existing RunId in place or creates one. A message without field 1 leaves Value at
    /// its constructed value.
    /// </summary>
    static Burraco.Logic.RunId Read(Burraco.Logic.RunId runId, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(runId == null) { runId = new Burraco.Logic.RunId(); ProtoReader.NoteObject(runId, reader); }
                    System.Int32 typedVal = reader.ReadInt32();
                    runId.Value = typedVal;
                    break;
                default:
                    if(runId == null) { runId = new Burraco.Logic.RunId(); ProtoReader.NoteObject(runId, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(runId == null) { runId = new Burraco.Logic.RunId(); ProtoReader.NoteObject(runId, reader); }
        return runId;
    }
    /// <summary>
    /// numberOfPlayers, gameMode and randomSeed are always written as fields 1 to 3, even when 0,
    /// so reading them always overwrites the target. matchState is written as field 4 only when
    /// set.
    /// </summary>
    static void Write(Burraco.Logic.GameInitializer gameInitializer, ProtoBuf.ProtoWriter writer) {
        
        if (gameInitializer.GetType() != typeof(Burraco.Logic.GameInitializer)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.GameInitializer), gameInitializer.GetType());
        System.Int32 numberOfPlayers = gameInitializer.numberOfPlayers;
        
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt32(numberOfPlayers, writer);
        Burraco.Logic.GameMode gameMode = gameInitializer.gameMode;
        
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
                // Unlike GameState, this writes the mode with underlying value 0 too. An invalid
                // value throws after the field-2 header, leaving partial output.
                Burraco.Logic.GameMode typedVal = (Burraco.Logic.GameMode)gameMode;
                switch (typedVal)
                {
                    case Burraco.Logic.GameMode.ClassicBurraco:
                        ProtoWriter.WriteInt32((int)0, writer);
                        break;
                    case Burraco.Logic.GameMode.BurocoBurraco:
                        ProtoWriter.WriteInt32((int)1, writer);
                        break;
                    case Burraco.Logic.GameMode.BurocoBurracoPulito:
                        ProtoWriter.WriteInt32((int)2, writer);
                        break;
                    case Burraco.Logic.GameMode.BurocoBurracoScopaHonos:
                        ProtoWriter.WriteInt32((int)3, writer);
                        break;
                    case Burraco.Logic.GameMode.BurrachissimoHonos:
                        ProtoWriter.WriteInt32((int)4, writer);
                        break;
                    default:
                        ProtoWriter.ThrowEnumException(writer, typedVal);
                        break;
                }
        System.Int32 randomSeed = gameInitializer.randomSeed;
        
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
        ProtoWriter.WriteInt32(randomSeed, writer);
        Burraco.Logic.MatchState matchState = gameInitializer.matchState;
            if(matchState != null)
            {
                ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(matchState, writer);
                Write(matchState, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
    }
    /// <summary>
    /// Merges into the given initializer or a new one. The three ints and the mode are overwritten
    /// as they arrive, and matchState is merged into any existing MatchState.
    /// </summary>
    static Burraco.Logic.GameInitializer Read(Burraco.Logic.GameInitializer gameInitializer, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(gameInitializer == null) { gameInitializer = new Burraco.Logic.GameInitializer(); ProtoReader.NoteObject(gameInitializer, reader); }
                    System.Int32 numberOfPlayers = reader.ReadInt32()
;
                    gameInitializer.numberOfPlayers = numberOfPlayers;
                    break;
                case 2:
                    if(gameInitializer == null) { gameInitializer = new Burraco.Logic.GameInitializer(); ProtoReader.NoteObject(gameInitializer, reader); }
                    // The cast-then-match check accepts only the five named modes. It agrees with
                    // the writer's 0 to 4 numbering only while those members keep that underlying
                    // order.
                    Burraco.Logic.GameMode typedVal = ((Burraco.Logic.GameMode)reader.ReadInt32())
;
                    switch (typedVal)
                    {
                        case Burraco.Logic.GameMode.ClassicBurraco:
                        case Burraco.Logic.GameMode.BurocoBurraco:
                        case Burraco.Logic.GameMode.BurocoBurracoPulito:
                        case Burraco.Logic.GameMode.BurocoBurracoScopaHonos:
                        case Burraco.Logic.GameMode.BurrachissimoHonos:
                            gameInitializer.gameMode = typedVal;
                            break;
                        default:
                            reader.ThrowEnumException(typeof(Burraco.Logic.GameMode), (int)typedVal);
                            break;
                    }
                    break;
                case 3:
                    if(gameInitializer == null) { gameInitializer = new Burraco.Logic.GameInitializer(); ProtoReader.NoteObject(gameInitializer, reader); }
                    System.Int32 randomSeed = reader.ReadInt32()
;
                    gameInitializer.randomSeed = randomSeed;
                    break;
                case 4:
                    if(gameInitializer == null) { gameInitializer = new Burraco.Logic.GameInitializer(); ProtoReader.NoteObject(gameInitializer, reader); }
                    Burraco.Logic.MatchState matchState = gameInitializer.matchState;
                    
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.MatchState subValue = Read(matchState, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    if(subValue != null) gameInitializer.matchState = subValue;
                    break;
                default:
                    if(gameInitializer == null) { gameInitializer = new Burraco.Logic.GameInitializer(); ProtoReader.NoteObject(gameInitializer, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(gameInitializer == null) { gameInitializer = new Burraco.Logic.GameInitializer(); ProtoReader.NoteObject(gameInitializer, reader); }
        return gameInitializer;
    }
    /// <summary>
    /// The top-level MatchMode writer. All three modes are written, including the one with
    /// underlying value 0, as Single 0, BestOf3 1 and BestOf5 2 under field 1.
    /// </summary>
    static void Write(Burraco.Logic.MatchMode matchMode, ProtoBuf.ProtoWriter writer) {
        
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
                Burraco.Logic.MatchMode typedVal = (Burraco.Logic.MatchMode)matchMode;
                switch (typedVal)
                {
                    case Burraco.Logic.MatchMode.Single:
                        ProtoWriter.WriteInt32((int)0, writer);
                        break;
                    case Burraco.Logic.MatchMode.BestOf3:
                        ProtoWriter.WriteInt32((int)1, writer);
                        break;
                    case Burraco.Logic.MatchMode.BestOf5:
                        ProtoWriter.WriteInt32((int)2, writer);
                        break;
                    default:
                        ProtoWriter.ThrowEnumException(writer, typedVal);
                        break;
                }
    }
    /// <summary>
    /// The explicit mapping ignores the incoming matchMode and the enum's underlying values. Any
    /// number other than 0 to 2 throws.
    /// </summary>
    static Burraco.Logic.MatchMode Read(Burraco.Logic.MatchMode matchMode, ProtoBuf.ProtoReader reader) {
        Burraco.Logic.MatchMode result = default(Burraco.Logic.MatchMode);
        int value = reader.ReadInt32();
        switch (value)
        {
            case (int)0:
                result = Burraco.Logic.MatchMode.Single;
                break;
            case (int)1:
                result = Burraco.Logic.MatchMode.BestOf3;
                break;
            case (int)2:
                result = Burraco.Logic.MatchMode.BestOf5;
                break;
            default:
                reader.ThrowEnumException(typeof(Burraco.Logic.MatchMode), value);
                break;
        }
        return result;
    }
    /// <summary>
    /// Writes each non-null team score as a field-1 sub-message. Null entries are skipped, so [A,
    /// null, B] reads back as [A, B].
    /// </summary>
    static void Write(Burraco.Logic.GameFinalScore gameFinalScore, ProtoBuf.ProtoWriter writer) {
        
        if (gameFinalScore.GetType() != typeof(Burraco.Logic.GameFinalScore)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.GameFinalScore), gameFinalScore.GetType());
        Burraco.Logic.TeamFinalScore[] teamScores = gameFinalScore.teamScores;
            if(teamScores != null)
            {
                for (int i = 0; i < teamScores.Length; i++)
                {
                    if (teamScores[i] != null)
                    {
                        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                        SubItemToken token = ProtoWriter.StartSubItem(teamScores[i], writer);
                        Write(teamScores[i], writer);
                        ProtoWriter.EndSubItem(token, writer);
                    }
                }
            }
    }
    /// <summary>
    /// Merges into the given score or a new one. Only field 1 carries data, and other fields are
    /// skipped.
    /// </summary>
    static Burraco.Logic.GameFinalScore Read(Burraco.Logic.GameFinalScore gameFinalScore, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(gameFinalScore == null) { gameFinalScore = new Burraco.Logic.GameFinalScore(); ProtoReader.NoteObject(gameFinalScore, reader); }
                    Burraco.Logic.TeamFinalScore[] teamScores;System.Collections.Generic.List<Burraco.Logic.TeamFinalScore> newValueList = new System.Collections.Generic.List<Burraco.Logic.TeamFinalScore>();
                            int fieldNumber = reader.FieldNumber;
                            do {{
                                Burraco.Logic.TeamFinalScore newNewValue;
                                { 

                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.TeamFinalScore subValue_1 = Read((Burraco.Logic.TeamFinalScore)null, reader);
                    Burraco.Logic.TeamFinalScore subValue_0 = subValue_1;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_0; }
                                newValueList.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            // Unlike the other array readers, this one builds the array from the
                            // new items only, so any existing teamScores is replaced. If field-1
                            // items arrive in two separate groups, the second group's array
                            // replaces the first.
                            Burraco.Logic.TeamFinalScore[] arr;arr = new Burraco.Logic.TeamFinalScore[newValueList.Count]; newValueList.CopyTo(arr, 0);teamScores = arr;
;
                    if(teamScores != null) gameFinalScore.teamScores = teamScores;
                    break;
                default:
                    if(gameFinalScore == null) { gameFinalScore = new Burraco.Logic.GameFinalScore(); ProtoReader.NoteObject(gameFinalScore, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(gameFinalScore == null) { gameFinalScore = new Burraco.Logic.GameFinalScore(); ProtoReader.NoteObject(gameFinalScore, reader); }
        return gameFinalScore;
    }
    /// <summary>
    /// Each run becomes a field-1 sub-message, in list order. A null or empty Runs list writes
    /// nothing.
    /// </summary>
    static void Write(Burraco.Logic.RunZone runZone, ProtoBuf.ProtoWriter writer) {
        
        if (runZone.GetType() != typeof(Burraco.Logic.RunZone)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.RunZone), runZone.GetType());
        System.Collections.Generic.List<Burraco.Logic.Run> runs = runZone.Runs;
            if(runs != null)
            {
                foreach (Burraco.Logic.Run subItem in (System.Collections.Generic.List<Burraco.Logic.Run>)runs)
                {
                    ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                    SubItemToken token = ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    ProtoWriter.EndSubItem(token, writer);
                }
            }
    }
    /// <summary>
    /// Runs are appended to an existing Runs list or placed in a new List that is then assigned.
    /// Each run is read from null, so each is a new object.
    /// </summary>
    static Burraco.Logic.RunZone Read(Burraco.Logic.RunZone runZone, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(runZone == null) { runZone = new Burraco.Logic.RunZone(); ProtoReader.NoteObject(runZone, reader); }
                    System.Collections.Generic.List<Burraco.Logic.Run> runs = runZone.Runs;
                    System.Collections.Generic.List<Burraco.Logic.Run> newValue = runs;if (runs == null) {runs = new System.Collections.Generic.List<Burraco.Logic.Run>();} 
                            int fieldNumber = reader.FieldNumber;
                            do {{
                                Burraco.Logic.Run newNewValue;
                                { 

                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Run subValue = Read((Burraco.Logic.Run)null, reader);
                    Burraco.Logic.Run subValue_0 = subValue;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_0; }
                                runs.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            // The setter runs only when the list was newly created. An existing
                            // list has already been extended in place.
                            if(newValue == runs) {{newValue = null;}} else {{newValue = runs;}}
                            if(newValue != null) runZone.Runs = newValue;
                    break;
                default:
                    if(runZone == null) { runZone = new Burraco.Logic.RunZone(); ProtoReader.NoteObject(runZone, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(runZone == null) { runZone = new Burraco.Logic.RunZone(); ProtoReader.NoteObject(runZone, reader); }
        return runZone;
    }
    /// <summary>
    /// Id and HaChiuso are always written, as fields 1 and 4. The hand (Mano) and the CannotDiscard
    /// card are written as fields 2 and 3 only when set. A player with Id 0 therefore still
    /// produces a body.
    /// </summary>
    static void Write(Burraco.Logic.Player player, ProtoBuf.ProtoWriter writer) {
        
        if (player.GetType() != typeof(Burraco.Logic.Player)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.Player), player.GetType());
        System.Int32 id = player.Id;
        
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt32(id, writer);
        Burraco.Logic.SimpleZone mano = player.Mano;
            if(mano != null)
            {
                ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(mano, writer);
                Write(mano, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        Burraco.Logic.Card cannotDiscard = player.CannotDiscard;
            if(cannotDiscard != null)
            {
                ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
                SubItemToken token = ProtoWriter.StartSubItem(cannotDiscard, writer);
                Write(cannotDiscard, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        System.Boolean haChiuso = player.HaChiuso;
        
            ProtoWriter.WriteFieldHeader(4, WireType.Variant, writer);
        ProtoWriter.WriteBoolean(haChiuso, writer);
    }
    /// <summary>
    /// Merges into the given player or a new one. Mano is merged into any existing hand, so the
    /// cards are appended. CannotDiscard is updated in place when it already exists.
    /// </summary>
    static Burraco.Logic.Player Read(Burraco.Logic.Player player, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(player == null) { player = new Burraco.Logic.Player(); ProtoReader.NoteObject(player, reader); }
                    System.Int32 id = reader.ReadInt32()
;
                    player.Id = id;
                    break;
                case 2:
                    if(player == null) { player = new Burraco.Logic.Player(); ProtoReader.NoteObject(player, reader); }
                    Burraco.Logic.SimpleZone mano = player.Mano;
                    
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.SimpleZone subValue = Read(mano, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    if(subValue != null) player.Mano = subValue;
                    break;
                case 3:
                    if(player == null) { player = new Burraco.Logic.Player(); ProtoReader.NoteObject(player, reader); }
                    // The existing card is passed down, so Read(Card) overwrites its Id instead of
                    // allocating. If no card exists, a new SerializedCard is created and assigned.
                    Burraco.Logic.Card cannotDiscard = player.CannotDiscard;
                    
                    token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Card subValue_0 = Read(cannotDiscard, reader);
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    if(subValue_0 != null) player.CannotDiscard = subValue_0;
                    break;
                case 4:
                    if(player == null) { player = new Burraco.Logic.Player(); ProtoReader.NoteObject(player, reader); }
                    System.Boolean haChiuso = reader.ReadBoolean();
                player.HaChiuso = haChiuso;
                break;
                default:
                    if(player == null) { player = new Burraco.Logic.Player(); ProtoReader.NoteObject(player, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(player == null) { player = new Burraco.Logic.Player(); ProtoReader.NoteObject(player, reader); }
        return player;
    }
    /// <summary>
    /// All eight ints are always written, as fields 1 to 8. Each header fits in one byte because
    /// the field numbers are below 16. A score of all zeros is 16 bytes: 8 headers and 8 one-byte
    /// zero varints. A negative value such as -10 takes 10 bytes, because int32 varints sign-extend
    /// negatives.
    /// </summary>
    static void Write(Burraco.Logic.TeamFinalScore teamFinalScore, ProtoBuf.ProtoWriter writer) {
        
        if (teamFinalScore.GetType() != typeof(Burraco.Logic.TeamFinalScore)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.TeamFinalScore), teamFinalScore.GetType());
        System.Int32 burracoPulito = teamFinalScore.burracoPulito;
        
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt32(burracoPulito, writer);
        System.Int32 buracoSporco = teamFinalScore.buracoSporco;
        
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt32(buracoSporco, writer);
        System.Int32 tavolo = teamFinalScore.tavolo;
        
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
        ProtoWriter.WriteInt32(tavolo, writer);
        System.Int32 chiusura = teamFinalScore.chiusura;
        
            ProtoWriter.WriteFieldHeader(4, WireType.Variant, writer);
        ProtoWriter.WriteInt32(chiusura, writer);
        System.Int32 mano = teamFinalScore.mano;
        
            ProtoWriter.WriteFieldHeader(5, WireType.Variant, writer);
        ProtoWriter.WriteInt32(mano, writer);
        System.Int32 pozzetto = teamFinalScore.pozzetto;
        
            ProtoWriter.WriteFieldHeader(6, WireType.Variant, writer);
        ProtoWriter.WriteInt32(pozzetto, writer);
        System.Int32 burracoNobile = teamFinalScore.burracoNobile;
        
            ProtoWriter.WriteFieldHeader(7, WireType.Variant, writer);
        ProtoWriter.WriteInt32(burracoNobile, writer);
        System.Int32 burracoReale = teamFinalScore.burracoReale;
        
            ProtoWriter.WriteFieldHeader(8, WireType.Variant, writer);
        ProtoWriter.WriteInt32(burracoReale, writer);
    }
    /// <summary>
    /// Each of fields 1 to 8 overwrites its member as it arrives. Members whose field is missing
    /// keep their constructed values, and unknown fields are skipped.
    /// </summary>
    static Burraco.Logic.TeamFinalScore Read(Burraco.Logic.TeamFinalScore teamFinalScore, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
                    System.Int32 burracoPulito = reader.ReadInt32()
;
                    teamFinalScore.burracoPulito = burracoPulito;
                    break;
                case 2:
                    if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
                    System.Int32 buracoSporco = reader.ReadInt32()
;
                    teamFinalScore.buracoSporco = buracoSporco;
                    break;
                case 3:
                    if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
                    System.Int32 tavolo = reader.ReadInt32()
;
                    teamFinalScore.tavolo = tavolo;
                    break;
                case 4:
                    if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
                    System.Int32 chiusura = reader.ReadInt32()
;
                    teamFinalScore.chiusura = chiusura;
                    break;
                case 5:
                    if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
                    System.Int32 mano = reader.ReadInt32()
;
                    teamFinalScore.mano = mano;
                    break;
                case 6:
                    if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
                    System.Int32 pozzetto = reader.ReadInt32()
;
                    teamFinalScore.pozzetto = pozzetto;
                    break;
                case 7:
                    if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
                    System.Int32 burracoNobile = reader.ReadInt32()
;
                    teamFinalScore.burracoNobile = burracoNobile;
                    break;
                case 8:
                    if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
                    System.Int32 burracoReale = reader.ReadInt32()
;
                    teamFinalScore.burracoReale = burracoReale;
                    break;
                default:
                    if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(teamFinalScore == null) { teamFinalScore = new Burraco.Logic.TeamFinalScore(); ProtoReader.NoteObject(teamFinalScore, reader); }
        return teamFinalScore;
    }
    /// <summary>
    /// Writes the run's cards first, as repeated field 1, then Id as field 2. Id is always written,
    /// even when 0.
    /// </summary>
    static void Write(Burraco.Logic.Run run, ProtoBuf.ProtoWriter writer) {
        
        if (run.GetType() != typeof(Burraco.Logic.Run)) ThrowUnexpectedSubtype(typeof(Burraco.Logic.Run), run.GetType());
        System.Collections.Generic.List<Burraco.Logic.Card> cards = run.Cards;
            if(cards != null)
            {
                foreach (Burraco.Logic.Card subItem in (System.Collections.Generic.List<Burraco.Logic.Card>)cards)
                {
                    ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                    SubItemToken token = ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    ProtoWriter.EndSubItem(token, writer);
                }
            }
        System.Int32 id = run.Id;
        
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt32(id, writer);
    }
    /// <summary>
    /// Fields can arrive in any order. Cards are appended to an existing Cards list or to a new
    /// one, and Id is overwritten.
    /// </summary>
    static Burraco.Logic.Run Read(Burraco.Logic.Run run, ProtoBuf.ProtoReader reader) {
        
        int num;
        while ((num = reader.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if(run == null) { run = new Burraco.Logic.Run(); ProtoReader.NoteObject(run, reader); }
                    System.Collections.Generic.List<Burraco.Logic.Card> cards = run.Cards;
                    System.Collections.Generic.List<Burraco.Logic.Card> newValue = cards;if (cards == null) {cards = new System.Collections.Generic.List<Burraco.Logic.Card>();} 
                            int fieldNumber = reader.FieldNumber;
                            do {{
                                Burraco.Logic.Card newNewValue;
                                { 

                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    Burraco.Logic.Card subValue = Read((Burraco.Logic.Card)null, reader);
                    Burraco.Logic.Card subValue_0 = subValue;
                    ProtoReader.EndSubItem(token, reader);
                    ;
                    newNewValue = subValue_0; }
                                cards.Add(newNewValue);
                            }} while (reader.TryReadFieldHeader(fieldNumber));
                            // Assignment happens only when a new list was created, so an existing
                            // list is kept and extended.
                            if(newValue == cards) {{newValue = null;}} else {{newValue = cards;}}
                            if(newValue != null) run.Cards = newValue;
                    break;
                case 2:
                    if(run == null) { run = new Burraco.Logic.Run(); ProtoReader.NoteObject(run, reader); }
                    System.Int32 id = reader.ReadInt32()
;
                    run.Id = id;
                    break;
                default:
                    if(run == null) { run = new Burraco.Logic.Run(); ProtoReader.NoteObject(run, reader); }
                    reader.SkipField();
                    break;
            }
        }
        if(run == null) { run = new Burraco.Logic.Run(); ProtoReader.NoteObject(run, reader); }
        return run;
    }
    /// <summary>
    /// Dispatches on the key from GetKeyImpl. The cast to the overload's type unboxes enums and
    /// checks the reference types. A key with no case writes nothing.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoBuf.ProtoWriter writer) {
        switch (key)
        {
            // Keys 0 to 5 write an action body directly, without the GameAction wrapper field that
            // key 8 adds, so bytes written under these keys carry no record of the class.
            case 0:
                Write((Burraco.Logic.Discard)value, writer);
                return;
            case 1:
                Write((Burraco.Logic.MakeRun)value, writer);
                return;
            case 2:
                Write((Burraco.Logic.PickUpAndMakeRun)value, writer);
                return;
            case 3:
                Write((Burraco.Logic.PickUp)value, writer);
                return;
            case 4:
                Write((Burraco.Logic.Draw)value, writer);
                return;
            case 5:
                Write((Burraco.Logic.StartGame)value, writer);
                return;
            case 6:
                Write((Burraco.Logic.Card)value, writer);
                return;
            case 7:
                Write((Burraco.Logic.GameState)value, writer);
                return;
            // Key 8 is what GetKeyImpl returns for GameAction and all six action classes. This
            // route adds the wrapper field that lets a reader rebuild the right class.
            case 8:
                Write((Burraco.Logic.GameAction)value, writer);
                return;
            case 9:
                Write((Burraco.Logic.GameReplay)value, writer);
                return;
            case 10:
                Write((Burraco.Logic.MatchState)value, writer);
                return;
            case 11:
                Write((Burraco.Logic.SerializedCard)value, writer);
                return;
            case 12:
                Write((Burraco.Logic.GameMode)value, writer);
                return;
            case 13:
                Write((Burraco.Logic.SimpleZone)value, writer);
                return;
            case 14:
                Write((Burraco.Logic.Team)value, writer);
                return;
            case 15:
                Write((Burraco.Logic.TurnPhase)value, writer);
                return;
            case 16:
                Write((Burraco.Logic.RunId)value, writer);
                return;
            case 17:
                Write((Burraco.Logic.GameInitializer)value, writer);
                return;
            case 18:
                Write((Burraco.Logic.MatchMode)value, writer);
                return;
            case 19:
                Write((Burraco.Logic.GameFinalScore)value, writer);
                return;
            case 20:
                Write((Burraco.Logic.RunZone)value, writer);
                return;
            case 21:
                Write((Burraco.Logic.Player)value, writer);
                return;
            case 22:
                Write((Burraco.Logic.TeamFinalScore)value, writer);
                return;
            case 23:
                Write((Burraco.Logic.Run)value, writer);
                return;
            default:
                return;
        }
    }
    /// <summary>
    /// value is the object to merge into, or null to build a new one. The chosen Read returns the
    /// finished object, which may be a different instance, for example when an action changes
    /// class. A key with no case returns null.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoBuf.ProtoReader reader) {
        switch (key)
        {
            case 0:
                return Read((Burraco.Logic.Discard)value, reader);
            case 1:
                return Read((Burraco.Logic.MakeRun)value, reader);
            case 2:
                return Read((Burraco.Logic.PickUpAndMakeRun)value, reader);
            case 3:
                return Read((Burraco.Logic.PickUp)value, reader);
            case 4:
                return Read((Burraco.Logic.Draw)value, reader);
            case 5:
                return Read((Burraco.Logic.StartGame)value, reader);
            case 6:
                return Read((Burraco.Logic.Card)value, reader);
            case 7:
                return Read((Burraco.Logic.GameState)value, reader);
            case 8:
                return Read((Burraco.Logic.GameAction)value, reader);
            case 9:
                return Read((Burraco.Logic.GameReplay)value, reader);
            case 10:
                return Read((Burraco.Logic.MatchState)value, reader);
            case 11:
                return Read((Burraco.Logic.SerializedCard)value, reader);
            case 12:
                // Enum keys go through helper methods because unboxing a null object to GameMode
                // would throw NullReferenceException. Reference-type casts accept null.
                return ReadGameModeObject(value, reader);
            case 13:
                return Read((Burraco.Logic.SimpleZone)value, reader);
            case 14:
                return Read((Burraco.Logic.Team)value, reader);
            case 15:
                return ReadTurnPhaseObject(value, reader);
            case 16:
                return Read((Burraco.Logic.RunId)value, reader);
            case 17:
                return Read((Burraco.Logic.GameInitializer)value, reader);
            case 18:
                return ReadMatchModeObject(value, reader);
            case 19:
                return Read((Burraco.Logic.GameFinalScore)value, reader);
            case 20:
                return Read((Burraco.Logic.RunZone)value, reader);
            case 21:
                return Read((Burraco.Logic.Player)value, reader);
            case 22:
                return Read((Burraco.Logic.TeamFinalScore)value, reader);
            case 23:
                return Read((Burraco.Logic.Run)value, reader);
            default:
                return null;
        }
    }
    /// <summary>
    /// Supplies default(GameMode) when no boxed value was given. Read(GameMode) ignores its first
    /// argument, so the result depends only on the next varint in the stream.
    /// </summary>
    internal static object ReadGameModeObject(object value, ProtoBuf.ProtoReader reader) {
        if (value != null) return Read((Burraco.Logic.GameMode)value, reader);
        return Read(default(Burraco.Logic.GameMode), reader);
    }
    /// <summary>
    /// Guards against unboxing null for TurnPhase, like the GameMode helper. The returned phase is
    /// boxed back to object for Deserialize.
    /// </summary>
    internal static object ReadTurnPhaseObject(object value, ProtoBuf.ProtoReader reader) {
        if (value != null) return Read((Burraco.Logic.TurnPhase)value, reader);
        return Read(default(Burraco.Logic.TurnPhase), reader);
    }
    /// <summary>
    /// Does the same null guard for MatchMode, so Deserialize with key 18 works whether or not an
    /// existing boxed mode is passed.
    /// </summary>
    internal static object ReadMatchModeObject(object value, ProtoBuf.ProtoReader reader) {
        if (value != null) return Read((Burraco.Logic.MatchMode)value, reader);
        return Read(default(Burraco.Logic.MatchMode), reader);
    }
}
