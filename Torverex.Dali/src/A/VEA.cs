/*
 * Runs a state machine, derived from JW, that finds the devices on one line's bus one at a time
 * and gives each a short address, for either DaliStandard or SyrovioInput devices. M reads the
 * run's settings from its argument, raises the Start event and calls U. T builds the states and
 * the transitions between them: each state has a handler that returns the next event, and each
 * transition runs an action on the way to its target state. The range fields lowerLimit,
 * upperLimit, searchAddress and nextAddress hold a halving search over the range 0 to 0xFFFFFF,
 * which narrows to the lowest value that still gets an answer. Once a value is found, shortAddress
 * is filled from LineEngine.Devices, the device is added and checked, then registered, and the
 * search starts again over the whole range.
 */
using System;
using log4net;
using Torverex.Base.Utils;
using Torverex.Dali.Engine;

namespace A
{
    /*  Esta clase hereda de JW y es la responsable de enumerar todos los dispositivos conectados al bus DALI de una línea del LineEngine. */
    internal sealed class VEA : JW
    {
        /*  Identificadores de los parámetros globales del estado*/

        /*PARAMETROS BALLASTS*/
        public static string ld = "PROTOCOL_DALI";
        /// <summary>
        /// Key for a bool that M copies into stopBeforeSearch; when the key is absent,
        /// stopBeforeSearch becomes true.
        /// </summary>
        public static string E = "SHORT_MASK";
        /*PARAMETROS INPUTS*/
        public static string I = "SEARCH_ADDRESS_TYPE";
        /// <summary>
        /// Key read only when the address type is Single; M unboxes it with a byte cast, so the
        /// stored object must be a boxed byte or M throws InvalidCastException.
        /// </summary>
        public static string K = "SEARCH_ADDRESS_VALUE";
        /// <summary>
        /// Key for a bool copied into onlyNewDevices; when it is absent the value is false.
        /// </summary>
        public static string F = "ONLY_NEW_DEVICES";

        /*  Enum con los diferentes eventos de la máquina de estados del algoritmo para la enumeración de los dispositivos. */
        internal enum EnumerationEvent : int
        {
            /// <summary>
            /// Handlers return these values wrapped in a QW, and T matches each value against the
            /// current state to pick a transition. Finished leads from the start state or the stop
            /// state back to idle.
            /// </summary>
            Finished = 0,
            Idle = 1,
            Start = 2,
            Terminate = 3,
            Waited = 4,
            Initialise = 5,
            Search = 6,
            Compare = 7,
            Answered = 8,
            NoAnswer = 9,
            QuerySent = 10,
            AddDevice = 11,
            Adding = 12,
            Timeout = 13,
            Reinitialise = 14,
            Matched = 15,
            NextAddress = 16,
            CheckAddresses = 17,
            /// <summary>
            /// Every Abort transition goes to terminateState through addingState2MW;
            /// checkNextProtocol then chooses between Terminate and Initialise.
            /// </summary>
            Abort = 18
        }

        /// <summary>
        /// One logger is shared by every instance. It writes Info lines when commands are built and
        /// Error lines when checkAddedDevice gives up on a device.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(DaliLogRepositories.Ensure(XIA.H(4019)), XIA.H(4026)); /*  Definimos la variable para registrar errores */

        /*  Variables locales  */
        private uint searchAddress;					/*  Almacena el valor que hay que buscar en el bus   */
        /// <summary>
        /// terminateSendingMW puts this value into the search command and then copies it into
        /// searchAddress. It is recomputed by middleOfRange after each compare, unless an answered
        /// compare hits lowerLimit.
        /// </summary>
        private uint nextAddress;					/*  Almacena el siguiente valor de búsqueda en el bus */
        /// <summary>
        /// Lowered to searchAddress by verifyingLsbMW each time a compare is answered.
        /// </summary>
        private uint upperLimit;					/*  Almacena el valor superior del rango en el que se encuentra el dispositivo*/
        /// <summary>
        /// Raised to searchAddress + 1 by increasingRangeMW each time a compare gets no answer.
        /// </summary>
        private uint lowerLimit;					/*  Almacena el valor inferior del rango en el que se encuentra el dispositivo*/
        /// <summary>
        /// A deadline in microseconds, set 13 minutes ahead by setupStateMW and waitingRequestMW.
        /// checkTimeout compares it with the current counter value.
        /// </summary>
        private long readoutTime;                   /*  Almacena el momento en el que hay que hacer el readout. */

        /// <summary>
        /// Filled from LineEngine.Devices.F using protocol and addressIndex. A value of 0xFF aborts
        /// in checkNarrowedRange, and any value of 0x40 or above aborts in nodeAddedMW.
        /// </summary>
        private byte shortAddress;					/*  Guarda la dirección corta encontrada que hay que asignar al dispositivo*/
        /// <summary>
        /// Reset to 0 in setupStateMW and incremented only by nextStatusRequestMW; as a byte it
        /// wraps from 255 back to 0.
        /// </summary>
        private byte addressIndex;					/*  Almacena la dirección corta que hay que asignar al dispositivo siguiente */
        /// <summary>
        /// Incremented by nodeFoundMW and reset to 0 when checkNarrowedRange finds a value.
        /// checkAddedDevice treats a value of 2 or more as a failed add.
        /// </summary>
        private uint addedCount;                    /*  Número de veces que se ha añadido un dispositivo, para velar por el estado anómalo de haberlos detectado todos */
        /// <summary>
        /// Lets checkRaisedRange restart the whole range once after a search runs off the top of
        /// the range. It is re-armed from stopBeforeSearch on every answered compare and in
        /// setupStateMW.
        /// </summary>
        private bool stopAllowed;					/*  Para regular el número de comandos STOP enviados */
        /// <summary>
        /// Source that stopAllowed is reset from; false disables the one-time restart in
        /// checkRaisedRange.
        /// </summary>
        private bool stopBeforeSearch;              /*  Si hay que hacer un Stop previo a comenzar el barrido para detectar todos los dispositivos*/

        /// <summary>
        /// 0xFFFFFFFF means no value is recorded. Otherwise it holds the searchAddress at which
        /// checkAddedDevice last gave up, and a second give-up at the same value aborts. Only the
        /// constructor and checkAddedDevice write it.
        /// </summary>
        private uint loopAddress;                   /*  Control de problema en bucles infinitos*/

        /// <summary>
        /// Lets checkAddedDevice restart the range once before it applies the loop check; the count
        /// goes back to 0 after that check.
        /// </summary>
        private int retries;                        /*  Reintentos de intentos totales para encontrar el dispositivo del que no se ha detectado respuesta */

        /*  PARAMETROS BALLASTS */
        private Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType;
        /// <summary>
        /// Set by M from the address type: 0xFF for Unaddressed, the K parameter for Single and
        /// 0x00 for Broadcast. It is passed with addressType into the initialise and re-send
        /// commands.
        /// </summary>
        private byte addressValue;
        /*  Control inicialización*/
        private bool firstSearch;

        /// <summary>
        /// Chooses which command classes every action builds. The switches in this class handle
        /// only DaliStandard and SyrovioInput, so any other value makes them do nothing.
        /// </summary>
        private Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType protocol;      /*  Protocolo DALI a utilizar durante la enumeración */
        /// <summary>
        /// When true, startState2MW may switch to SyrovioInput, and checkNextProtocol may step
        /// protocol forward after a run ends.
        /// </summary>
        private bool autoDetectProtocol;                  /*  Indicador de si hay que auto-detectar el protocolo */

        /*  Número de dispositivos de cada protocolo */
        private int standardCount;                  /*  Número de dispositvos en protocolo dali estandar */
        /// <summary>
        /// Filled together with standardCount by handleStartState. A non-zero value is required
        /// both for switching protocol at start and for stepping the protocol in checkNextProtocol.
        /// </summary>
        private int inputCount;                     /*  Número de dispositvos en protocolo Syrovio/InputDevices */

        /// <summary>
        /// When true, a found device first goes through the short-address status loop
        /// (CheckAddresses) instead of being added straight away.
        /// </summary>
        private bool onlyNewDevices;                /*  Indica si se debe buscar dispositivos sin dirección */

        /*  Constructor   */
        internal VEA(YBA e) : base("Enumeration State", e)
        {
            /*  Inicialización de variables para las comparaciones */
            readoutTime = 0x0000000000000000;
            // These values are overwritten before use by M and by setupStateMW or resetRange; only
            // loopAddress keeps its constructor value until checkAddedDevice writes it.
            shortAddress = 0x00;
            addressIndex = 0x00;
            addedCount = 0x00000000;
            // This is the "nothing recorded" value that checkAddedDevice tests before it compares
            // loopAddress with searchAddress.
            loopAddress = 0xFFFFFFFF;

            /*  Por defecto DALI standard */
            protocol = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard;
            autoDetectProtocol = false;

            /*  Inicialización parámetros ballasts */ 
            addressType = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Unaddressed;
            addressValue = 0xFF;
            firstSearch = true; // Comienzo en true por defecto

            /* Variable para controlar si hay que enviar previamente un Stop */
            stopBeforeSearch = true;
            // Kept equal to stopBeforeSearch, the same pairing that setupStateMW and
            // checkNarrowedRange restore.
            stopAllowed = stopBeforeSearch;
        }
        /* Fin del constructor */

        #region EngineState Members

        /* Función que hace el override para comenzar el algoritmo de enumeración (evento) y la máquina de estados */
        public override void M(JW.ZW e)
        {
            // When the argument is null, every setting from the constructor or an earlier run is
            // kept and the run still starts.
            if (e != null)
            {
                /* Factory DALI */
                string q = (string)(e.ContainsKey(ld) ? e[ld] : XIA.H(7368));
                // The protocol string is matched against two fixed values. Any other value,
                // including the default used when the key is missing, turns on auto-detection
                // starting with DaliStandard.
                if (q == XIA.H(7375))
                {
                    autoDetectProtocol = false;
                    protocol = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard;
                }
                else if (q == XIA.H(7392))
                {
                    autoDetectProtocol = false;
                    protocol = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput;
                }
                else
                {
                    autoDetectProtocol = true;
                    protocol = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard;
                }

                /*   Comprobar si hay que enviar un Stop previo a la búsqueda */
                if (!e.ContainsKey(E))
                {
                    // A missing key means a stop is allowed before the search, matching the
                    // constructor's default.
                    stopBeforeSearch = true;
                }
                else
                {
                    stopBeforeSearch = (bool)e[E];
                }

                onlyNewDevices = (bool)(e.ContainsKey(F) ? e[F] : false);

                /* Evaluar los parámetros de ballasts */
                addressType = (Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType)(e.ContainsKey(I) ? e[I] : Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Unaddressed);
                // This is cleared before the switch, so an address type outside the three cases
                // handled runs with addressValue 0.
                addressValue = 0;

                /* En función de si es dirección corta/sin dirección/broadcast, hay que establecer el parámetro Address con el valor correspondiente */
                switch (addressType)
                {
                    // Unaddressed keeps 0xFF, the same value the constructor uses.
                    case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Unaddressed:
                        addressValue = 0xFF;
                        break;

                    case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single:
                        // When the key is missing the value falls back to 0xFF, the Unaddressed
                        // value, even though the type stays Single.
                        addressValue = (byte)(e.ContainsKey(K) ? e[K] : (byte)0xFF);
                        break;
                    
                    case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast:
                        addressValue = 0x00;
                        break;
                }
            }

            /*  Al comenzar un evento hay que lanzar el comando para ir al estado inicial  */
            K(this, new QW((int)EnumerationEvent.Start, null));

            // This comes after the Start event, so the event is in place before U is called.
            U();
        }
        /* Fin del método M */

        /* Función que devuelve el tipo de dispositivo dependiendo del protocolo y el modelo del dispositivo */
        public static Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType O(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType protocolType, int nDeviceConfig)
        {
            /* Saco el tipo de dispositivo para añadirlo */
            Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType deviceType = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.None;
            // Maps a protocol and a config value to a device type. DaliStandard ignores the config
            // and always gives StdBallast. SyrovioInput maps 1, 2 and 3 to the button, motion and
            // light-sensor types, so config 2 gives OsmMotionDetectorInput. Any other config or
            // protocol gives None, and registerDevice does not register None.
            switch (protocolType)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    deviceType = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.StdBallast;
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    switch (nDeviceConfig)
                    {
                        case 1:
                            deviceType = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.OsmButtonSwitchInput;
                            break;
                        case 2:
                            deviceType = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.OsmMotionDetectorInput;
                            break;
                        case 3:
                            deviceType = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.OsmLightSensorInput;
                            break;
                    }
                    break;
            }
            return deviceType;
        }

        /* Función para devolver el estado inicial */
        protected override KW T()
        {
            // Each KW pairs a name with an IW that wraps the handler picking that state's next
            // event. A handler that returns null, as idleWait does, leaves the machine where it
            // is.
            KW idleState = new KW(XIA.H(6766), new IW(idleWait));
            KW startState = new KW(XIA.H(7413), new IW(startState2MW));
            KW readoutState = new KW(XIA.H(7460), new IW(readoutDone));
            KW stopState = new KW(XIA.H(7507), new IW(stopDone));
            KW initialiseState = new KW(XIA.H(7552), new IW(initialiseDone));
            KW searchState = new KW(XIA.H(7597), new IW(checkTimeout));
            KW waitingRequestState = new KW(XIA.H(7630), new IW(waitDone));
            KW compareState = new KW(XIA.H(7655), new IW(checkAnswer));
            KW narrowedRangeState = new KW(XIA.H(7696), new IW(checkNarrowedRange));
            KW increasingRangeState = new KW(XIA.H(7737), new IW(checkRaisedRange));
            KW addingState = new KW(XIA.H(7782), new IW(querySent));
            KW verifyingState = new KW(XIA.H(7823), new IW(checkAddedDevice));
            KW reinitialiseState = new KW(XIA.H(7886), new IW(restartSearch));
            KW nodeFoundState = new KW(XIA.H(7915), new IW(registerDevice));
            KW nodeAddedState = new KW(XIA.H(7958), new IW(nodeAddedMW));
            KW terminateState = new KW(XIA.H(8019), new IW(checkNextProtocol));

            /* Condiciones de acción de los estados */
            initialiseState.ActionStateCondition = new FW(XIA.H(7552), initialiseState, 100);
            // Only these eight states get a condition. The six JW.LW conditions hold a Sequence:
            // transition actions set it on the target state, and that state's handler reads it
            // back through s.State. All other states have no condition, so their handlers read
            // only fields.
            waitingRequestState.ActionStateCondition = new FW(XIA.H(8038), waitingRequestState, 100);
            compareState.ActionStateCondition = new JW.LW(XIA.H(7655), compareState, this, 60);
            verifyingState.ActionStateCondition = new JW.LW(XIA.H(8087), verifyingState, this, 50);
            readoutState.ActionStateCondition = new JW.LW(XIA.H(7460), readoutState, this, 50);
            stopState.ActionStateCondition = new JW.LW(XIA.H(7507), stopState, this, 50);
            nodeFoundState.ActionStateCondition = new JW.LW(XIA.H(7915), nodeFoundState, this, 50);
            nodeAddedState.ActionStateCondition = new JW.LW(XIA.H(7958), nodeAddedState, this, 50);

            // Idle is both the stored IdleState and the value returned, so a run begins and ends
            // there.
            IdleState = idleState;

            /* Declaración de los delegados de las funciones de las transiciones */
            MW noActionMW = new MW(noAction);
            MW handleStartStateMW = new MW(handleStartState);
            MW readoutStateMW = new MW(readoutMW);
            MW verifyLsbStateMW = new MW(verifyLsbMW);
            MW setupMW = new MW(setupStateMW);
            MW terminateMW = new MW(terminateSendingMW);
            MW prepareMW = new MW(prepareAddressingMW);
            MW narrowRangeMW = new MW(verifyingLsbMW);
            MW raiseRangeMW = new MW(increasingRangeMW);
            MW addMW = new MW(nodeFoundMW);
            MW searchInfoMW = new MW(setSearchInfoMW);
            MW waitMW = new MW(waitingRequestMW);
            MW lsbMW = new MW(setLsbMW);
            MW addressMW = new MW(setAddressMW);
            MW stopMW = new MW(addingState2MW);
            MW skipMW = new MW(skipAction);
            MW statusMW = new MW(sendStatusRequestMW);
            MW nextStatusMW = new MW(nextStatusRequestMW);

            /* Limpiamos todas las transiciones que hay actualmente en la máquina de estados */
            Transitions.Clear();

            /* Identifico y enlazo los estados y sus transiciones */
            Transitions.H(new DW(idleState, new QW((int)EnumerationEvent.Start, null), handleStartStateMW, startState));
            Transitions.H(new DW(startState, new QW((int)EnumerationEvent.Start, null), readoutStateMW, readoutState));
            Transitions.H(new DW(startState, new QW((int)EnumerationEvent.Finished, null), noActionMW, idleState));
            Transitions.H(new DW(readoutState, new QW((int)EnumerationEvent.Initialise, null), setupMW, initialiseState));
            Transitions.H(new DW(stopState, new QW((int)EnumerationEvent.Finished, null), noActionMW, idleState));
            Transitions.H(new DW(initialiseState, new QW((int)EnumerationEvent.Search, null), terminateMW, searchState));
            // The search state leaves for waitingRequestState once readoutTime has passed;
            // otherwise it goes to compare. Waited then returns to search without any action.
            Transitions.H(new DW(searchState, new QW((int)EnumerationEvent.Timeout, null), waitMW, waitingRequestState));
            Transitions.H(new DW(searchState, new QW((int)EnumerationEvent.Compare, null), prepareMW, compareState));
            Transitions.H(new DW(waitingRequestState, new QW((int)EnumerationEvent.Waited, null), skipMW, searchState));
            Transitions.H(new DW(compareState, new QW((int)EnumerationEvent.Answered, null), narrowRangeMW, narrowedRangeState));
            Transitions.H(new DW(compareState, new QW((int)EnumerationEvent.NoAnswer, null), raiseRangeMW, increasingRangeState));
            Transitions.H(new DW(narrowedRangeState, new QW((int)EnumerationEvent.Search, null), terminateMW, searchState));
            Transitions.H(new DW(narrowedRangeState, new QW((int)EnumerationEvent.Abort, null), stopMW, terminateState));
            Transitions.H(new DW(narrowedRangeState, new QW((int)EnumerationEvent.AddDevice, null), addMW, addingState));
            // Only taken when onlyNewDevices is set; statusMW builds a status sequence for the
            // current shortAddress before nodeAddedState checks the reply.
            Transitions.H(new DW(narrowedRangeState, new QW((int)EnumerationEvent.CheckAddresses, null), statusMW, nodeAddedState));
            Transitions.H(new DW(increasingRangeState, new QW((int)EnumerationEvent.Search, null), terminateMW, searchState));
            Transitions.H(new DW(increasingRangeState, new QW((int)EnumerationEvent.Abort, null), stopMW, terminateState));
            Transitions.H(new DW(addingState, new QW((int)EnumerationEvent.QuerySent, null), searchInfoMW, verifyingState));
            // A matching reply from the just-added device leads to setAddressMW, and
            // registerDevice then records the device.
            Transitions.H(new DW(verifyingState, new QW((int)EnumerationEvent.Matched, null), addressMW, nodeFoundState));
            Transitions.H(new DW(verifyingState, new QW((int)EnumerationEvent.Search, null), terminateMW, searchState));
            Transitions.H(new DW(verifyingState, new QW((int)EnumerationEvent.AddDevice, null), addMW, addingState));
            Transitions.H(new DW(verifyingState, new QW((int)EnumerationEvent.Reinitialise, null), lsbMW, reinitialiseState));
            Transitions.H(new DW(verifyingState, new QW((int)EnumerationEvent.Abort, null), stopMW, terminateState));
            Transitions.H(new DW(reinitialiseState, new QW((int)EnumerationEvent.Search, null), terminateMW, searchState));
            Transitions.H(new DW(nodeFoundState, new QW((int)EnumerationEvent.Reinitialise, null), lsbMW, reinitialiseState));
            // A self-loop: each NextAddress moves addressIndex on by one and queries the next
            // short address, until nodeAddedMW chooses AddDevice or Abort.
            Transitions.H(new DW(nodeAddedState, new QW((int)EnumerationEvent.NextAddress, null), nextStatusMW, nodeAddedState));
            Transitions.H(new DW(nodeAddedState, new QW((int)EnumerationEvent.AddDevice, null), addMW, addingState));
            Transitions.H(new DW(nodeAddedState, new QW((int)EnumerationEvent.Abort, null), stopMW, terminateState));
            // terminateState either stops, after which stopState finishes to idle, or goes back to
            // initialise with the next protocol chosen by checkNextProtocol.
            Transitions.H(new DW(terminateState, new QW((int)EnumerationEvent.Terminate, null), verifyLsbStateMW, stopState));
            Transitions.H(new DW(terminateState, new QW((int)EnumerationEvent.Initialise, null), setupMW, initialiseState));
            return idleState;
        }

        /// <summary>
        /// Builds the status sequence for the current shortAddress into nodeAddedState's condition,
        /// which nodeAddedMW then reads.
        /// </summary>
        private void sendStatusRequestMW(object o, DW t, QW e)
        {
            // The cast gives null when the target state has no condition, and throws
            // InvalidCastException when the condition is a different type such as FW.
            JW.LW mW = (JW.LW)t.FinalState.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");
            skippingCondition(mW);
        }

        private void nextStatusRequestMW(object o, DW t, QW e)
        {
            JW.LW mW = (JW.LW)t.FinalState.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");
            // Moves to the next index before a new short address is taken. nodeAddedMW then aborts
            // once the value reaches 0x40 or above, which includes the 0xFF value.
            addressIndex++;
            shortAddress = LineEngine.Devices.F(protocol, addressIndex);
            skippingCondition(mW);
        }

        /// <summary>
        /// Decides what to do with the status reply for shortAddress. The checks run in order:
        /// base.H or an out-of-range short address aborts, an error reply adds the device at this
        /// address, and a collision first passes an RHA or WAA command (single shortAddress plus
        /// broadcast 0xFF) to O and then adds. A clean reply moves on to the next index.
        /// </summary>
        private QW nodeAddedMW(object o, XW s)
        {
            if (base.H) return new QW((int)EnumerationEvent.Abort, null);
            if (shortAddress >= 0x40) return new QW((int)EnumerationEvent.Abort, null);
            JW.LW lW = (JW.LW)s.State.ActionStateCondition;
            if (lW == null) throw new NullReferenceException("Error al evaluar MW");
            if (lW.Sequence.HasErrors) return new QW((int)EnumerationEvent.AddDevice, null);
            if (lW.Sequence.HasCollisions)
            {
                switch (protocol)
                {
                    /* Si hay colisión se envía el comando al dispositivo y a todos por broadcast */
                    case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                        O(new RHA(null, LineEngine.M, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, 0xFF));
                        break;
                    case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                        O(new WAA(null, LineEngine.M, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, 0xFF));
                        break;
                }
                return new QW((int)EnumerationEvent.AddDevice, null);
            }
            return new QW((int)EnumerationEvent.NextAddress, null);
        }

        /* Función en la que se cuentan los dispositivos de cada protocolo (se realiza al inicio del algoritmo de búsqueda) */
        private void handleStartState(object o, DW t, QW e)
        {
            // Both counts are filled before startState2MW reads them on the next step. Later,
            // checkNextProtocol also relies on inputCount.
            standardCount = 0;
            inputCount = 0;
            LineEngine.Devices.F(out standardCount, out inputCount);
        }

        /* Función en la que se comprueba si se ha encontrado algún dispositivo en protocolo dali standard, y si no ha encontrado en el protocol Syrovio/InputDevices */
        private QW startState2MW(object o, XW state)
        {
            // Example: with protocol DaliStandard, standardCount 0, autoDetectProtocol true and
            // inputCount 3, protocol becomes SyrovioInput and Start is returned. When there are no
            // devices for the protocol in use, Finished returns the machine to idle with no bus
            // traffic.
            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                {
                    if (standardCount > 0)
                        return new QW((int)EnumerationEvent.Start, null);
                    else if (autoDetectProtocol == true && inputCount > 0)
                    {
                        protocol = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput;
                        return new QW((int)EnumerationEvent.Start, null);
                    }

                    break;
                }
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                {
                    if (inputCount > 0)
                    {
                        return new QW((int)EnumerationEvent.Start, null);
                    }

                    break;
                }
            }

            return new QW((int)EnumerationEvent.Finished, null);
        }

        /// <summary>
        /// Both transitions that enter nodeAddedState use this helper, so the sequence it stores is
        /// what nodeAddedMW inspects. Any protocol other than the two handled leaves the old
        /// Sequence in place.
        /// </summary>
        private void skippingCondition(JW.LW mW)
        {
            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    mW.Sequence = new MHA(null, LineEngine.M, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress);
                    O(mW.Sequence);
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    mW.Sequence = new LAA(null, LineEngine.M, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress);
                    O(mW.Sequence);
                    break;
            }
        }

        /*
         * Método para reiniciar todas las variables referentes a la búsqueda por el rango.
         */
        private void resetRange()
        {
            // Starts both the range and the first probe at the 24-bit top value 0xFFFFFF, so the
            // first compare covers every random address. shortAddress is cleared too, and
            // checkNarrowedRange sets it again before it is used.
            lowerLimit = 0x00000000;
            upperLimit = 0xFFFFFF;
            searchAddress = 0xFFFFFF;
            nextAddress = 0xFFFFFF;
            shortAddress = 0x00;

            /* Al inicio de la iteración pongo esta variable en true */
            firstSearch = true;
        }

        /* Función que devuelve el valor del medio del rango */
        private uint middleOfRange()
        {
            // Written as lower plus half the width so that the sum stays below the top of the
            // range. Example: lower 0 and upper 0xFFFFFF give 0x7FFFFF; lower 0x800000 and upper
            // 0xFFFFFF give 0xBFFFFF.
            return (lowerLimit + ((upperLimit - lowerLimit) / 0x02));
        }

        /// <summary>
        /// Used on the Finished transitions into idle, where nothing needs to be built.
        /// </summary>
        private static void noAction(object o, DW t, QW e)
        {
        }

        /// <summary>
        /// Builds a WHA or PAA sequence for shortAddress into nodeFoundState's condition.
        /// registerDevice later reads its get_I() value as the device config passed to O.
        /// </summary>
        private void setAddressMW(object o, DW t, QW e)
        {
            JW.LW mW = (JW.LW)t.FinalState.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");

            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    mW.Sequence = new WHA(null, LineEngine.M, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress);
                    O(mW.Sequence);
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    mW.Sequence = new PAA(null, LineEngine.M, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, shortAddress);
                    O(mW.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Builds an NHA or CEA sequence into verifyingState's condition. checkAddedDevice reads
        /// its get_I() value to confirm that the device answered with shortAddress.
        /// </summary>
        private void setSearchInfoMW(object o, DW t, QW e)
        {
            JW.LW mW = (JW.LW)t.FinalState.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");
            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    mW.Sequence = new NHA(null, LineEngine.M);
                    O(mW.Sequence);
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    mW.Sequence = new CEA(null, LineEngine.M);
                    O(mW.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Used on Waited, so the search state is entered again with the range left as it is.
        /// </summary>
        private static void skipAction(object o, DW t, QW e)
        {
        }

        /// <summary>
        /// Runs only on Terminate, putting a VAA sequence into stopState's condition before
        /// stopDone returns Finished.
        /// </summary>
        private void verifyLsbMW(object o, DW t, QW e)
        {
            JW.LW mW = (JW.LW)t.FinalState.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");
            mW.Sequence = new VAA(null, LineEngine.M);
            O(mW.Sequence);
        }

        /// <summary>
        /// Runs on the first Start transition; its OAA sequence fills readoutState's condition
        /// before readoutDone moves on to initialise.
        /// </summary>
        private void readoutMW(object o, DW t, QW e)
        {
            JW.LW mW = (JW.LW)t.FinalState.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");
            mW.Sequence = new OAA(null, LineEngine.M);
            O(mW.Sequence);
        }

        /// <summary>
        /// Runs on every Abort from the narrowed, increasing, verifying and node-added states. It
        /// passes a PHA or SAA command to O before checkNextProtocol decides whether the run ends
        /// or restarts with another protocol.
        /// </summary>
        private void addingState2MW(object o, DW t, QW e)
        {
            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    O(new PHA(null, LineEngine.M));
                    log.Info("VEA (addingState2MW) - Enviando comando ACTIVATE para activar y salir de busqueda");
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    O(new SAA(null, LineEngine.M));
                    log.Info("VEA (addingState2MW) - Enviando comando ACTIVATE(poniendo a 0xFF direcciones no utilizadas) para activar y salir de busqueda");
                    break;
            }
        }

        /// <summary>
        /// Runs on every Reinitialise. It passes LineEngine.K an AddressingBallasts or
        /// AddressingInputs progress value, built from LineEngine.Devices.K(protocol) with limits 0
        /// and 64, then passes an EAA or XEA command to O. restartSearch follows it.
        /// </summary>
        private void setLsbMW(object o, DW t, QW e)
        {
            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    LineEngine.K(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineEngineEventType.AddressingBallasts, new Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineProgress(LineEngine.Devices.K(protocol), 0d, 64d));

                    /* Funcionamiento INITIALISATION, RANDOMISE, READ MSBs DALI */
                    O(new EAA(null, LineEngine.M));
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    LineEngine.K(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineEngineEventType.AddressingInputs, new Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineProgress(LineEngine.Devices.K(protocol), 0d, 64d));

                    /* Funcionamiento INITIALISATION, RANDOMISE, READ MSBs SYROVIO */
                    O(new XEA(null, LineEngine.M));
                    break;
            }
        }

        /// <summary>
        /// Runs when the search state's deadline has passed. It passes JHA or NAA, built from the
        /// run's addressType and addressValue, to O; SyrovioInput also adds an OAA. The deadline
        /// then moves 13 minutes ahead, so Timeout is not chosen again straight away.
        /// </summary>
        private void waitingRequestMW(object o, DW t, QW e)
        {
            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    O(new JHA(null, LineEngine.M, addressType, addressValue));
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    O(new NAA(null, LineEngine.M, addressType, addressValue));
                    O(new OAA(null, LineEngine.M));
                    break;
            }
            /* Guardo tiempo en el que hay que hacer el ReadOut LSB de los dispositivos add */
            readoutTime = HighResolutionCounter.AddMinutesToMicros(HighResolutionCounter.MicrosValue, 13);
        }

        /// <summary>
        /// Idle never produces an event of its own; leaving idle takes the Start event raised by M.
        /// </summary>
        private static QW idleWait(object o, XW state)
        {
            /* No se puede hacer nada*/
            return null;
        }

        /// <summary>
        /// Reached from narrowedRangeState, from verifyingState after a failed check, and from
        /// nodeAddedState. Each pass increases addedCount, which checkAddedDevice limits to two
        /// attempts.
        /// </summary>
        private void nodeFoundMW(object o, DW t, QW e)
        {
            /* Se envía el comando para añadir el dispositivo actual con la dirección corta */
            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    O(new AAA(null, LineEngine.M, shortAddress));
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    O(new BEA(null, LineEngine.M, shortAddress));
                    break;
            }
            addedCount = addedCount + 1;
        }

        /// <summary>
        /// Example: lower 0 and search 0x7FFFFF with no answer give lower 0x800000 and next
        /// 0xBFFFFF. When search was 0xFFFFFF, lower becomes 0x1000000 and nextAddress falls
        /// outside the range, which checkRaisedRange catches.
        /// </summary>
        private void increasingRangeMW(object o, DW t, QW e)
        {
            lowerLimit = searchAddress + 1;
            nextAddress = middleOfRange();
        }

        /// <summary>
        /// An answered compare means the target lies at or below searchAddress, so that value
        /// becomes the new top of the range.
        /// </summary>
        private void verifyingLsbMW(object o, DW t, QW e)
        {
            upperLimit = searchAddress;

            /* Si el que me han pasado es el mínimo ya no hay que hacer nada más */
            if (searchAddress == lowerLimit) return;

            // When searchAddress equals lowerLimit this line is skipped, and checkNarrowedRange
            // treats the value as found. Example: with lower 5 and upper 6, the probe at 5
            // answers, upper becomes 5 and the device is found at 5.
            nextAddress = middleOfRange();
        }

        /// <summary>
        /// Builds the VHA or EEA compare sequence into compareState's condition; checkAnswer reads
        /// both its value and its collision flag.
        /// </summary>
        private void prepareAddressingMW(object o, DW t, QW e)
        {
            JW.LW mW = (JW.LW)t.FinalState.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");

            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    mW.Sequence = new VHA(null, LineEngine.M);
                    O(mW.Sequence);
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    mW.Sequence = new EEA(null, LineEngine.M);
                    O(mW.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Runs on every transition into the search state, so each compare is preceded by a search
        /// command for nextAddress.
        /// </summary>
        private void terminateSendingMW(object o, DW t, QW e)
        {
            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    /* Hacer el mensaje de búsqueda con el valor siguiente */
                    if (firstSearch)
                    {
                        // The first command after a reset carries only nextAddress. Later commands
                        // also carry the previous searchAddress, for example (0x7FFFFF, 0xFFFFFF)
                        // after the first probe.
                        firstSearch = false;
                        O(new BAA((HZ)null, LineEngine.M, nextAddress));
                    }
                    else O(new BAA((HZ)null, LineEngine.M, nextAddress, searchAddress));
                    break;
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    /* Hacer el mensaje de búsqueda con el valor siguiente */
                    if (firstSearch)
                    {
                        firstSearch = false;
                        O(new AEA((HZ)null, LineEngine.M, nextAddress));
                    }
                    else O(new AEA((HZ)null, LineEngine.M, nextAddress, searchAddress));
                    break;
            }

            // From here on searchAddress holds the value just probed, which the compare handlers
            // and the range actions use.
            searchAddress = nextAddress;
        }

        /* Función en la que se inicializan los bloques de comandos para cada protocolo */
        private void setupStateMW(object o, DW t, QW e)
        {
            // Runs on the first initialise and again whenever checkNextProtocol picks another
            // protocol, so retries, addressIndex, the range and stopAllowed start fresh for each
            // protocol.
            stopAllowed = stopBeforeSearch;
            retries = 0;
            addressIndex = 0;
            resetRange();

            switch (addressType)
            {
                // Single and Broadcast call LineEngine.Devices before any command is built;
                // Unaddressed leaves the device list alone.
                case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single:
                    LineEngine.Devices.K(protocol, addressValue, true);
                    break;
                case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast:
                    LineEngine.Devices.K(protocol, false);
                    LineEngine.Devices.aav(protocol);
                    break;
                default:
                    break;
            }

            // Builds a PN sequence whose first commands depend on the address type, then adds the
            // same closing commands for every type, and passes the whole sequence to O.
            switch (protocol)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                {
                    /* Al principio siempre hay que enviar el comando para iniciliar */
                    PN mW = new PN(null, LineEngine.M, null);
                    // Broadcast and Single differ only in the address given to NL (0xFF or
                    // addressValue); Unaddressed adds neither CP nor NL.
                    switch (addressType)
                    {
                        /* Funcionamiento INITIALISATION, RANDOMISE, READ MSBs DALI por broadcast DA=0xFF*/
                        case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast:
                        {
                            log.Info(XIA.H(8263) + LineEngine.DisplayName + XIA.H(5330));
                            // This CP(0xFF) comes before NL, and the order is the same for Single.
                            mW.I(new CP(0xFF));
                            mW.I(new NL(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, 0xFF));
                            break;
                        }
                        /* Funcionamiento INITIALISATION, RANDOMISE, READ MSBs. DALI por single DA=x */
                        case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single:
                        {
                            log.Info(XIA.H(8356) + addressValue + XIA.H(8437) + LineEngine.DisplayName + XIA.H(5330));
                            mW.I(new CP(0xFF));
                            mW.I(new NL(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, addressValue));
                            break;
                        }
                        /* Funcionamiento INITIALISATION, RANDOMISE, READ MSBs. */
                        case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Unaddressed:
                        {
                            log.Info(XIA.H(8458) + LineEngine.DisplayName + XIA.H(5330));
                            break;
                        }
                    }

                    // These three commands are added for every address type, with IP given the
                    // run's addressType and addressValue.
                    mW.I(new BP());
                    /* Comando para mensaje a los dispositivos llamando por broadcast o por x */
                    mW.I(new IP(addressType, addressValue));
                    // SyrovioInput below follows the same shape with QS, DV, TS, MS and DS in
                    // place of CP, NL, BP, IP and XP.
                    mW.I(new XP());
                    O(mW);
                    break;
                } 
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                {
                    /* Al principio siempre hay que enviar el comando para iniciliar */
                    PN mW = new PN(null, LineEngine.M, null);
                    switch (addressType)
                    {
                        /* Funcionamiento INITIALISATION, RANDOMISE, READ MSBs SYROVIO por broadcast DA=0xFF*/
                        case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast:
                        {
                            log.Info(XIA.H(8567) + LineEngine.DisplayName + XIA.H(5330));
                            mW.I(new QS(0xFF));
                            mW.I(new DV(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, 0xFF));
                            break;
                        }
                        /* Funcionamiento INITIALISATION, RANDOMISE, READ MSBs SYROVIO por single */
                        case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single:
                        {
                            log.Info(XIA.H(8656) + addressValue + XIA.H(8437) + LineEngine.DisplayName + XIA.H(5330));
                            mW.I(new QS(0xFF));
                            mW.I(new DV(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, addressValue));
                            break;
                        }
                        /* Funcionamiento INITIALISATION, RANDOMISE, READ MSBs. */
                        case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Unaddressed:
                        {
                            log.Info(XIA.H(8733) + LineEngine.DisplayName + XIA.H(5330));
                            break;
                        }
                    }
                    mW.I(new TS());
                    /* Comando para mensaje a los dispositivos llamando por broadcast o por x */
                    mW.I(new MS(addressType, addressValue));
                    mW.I(new DS());
                    O(mW);
                    break;
                }
            }
            // The 13-minute deadline starts when initialisation is built; a search that runs past
            // it takes the Timeout path through waitingRequestMW.
            readoutTime = HighResolutionCounter.AddMinutesToMicros(HighResolutionCounter.MicrosValue, 13);
        }

        /// <summary>
        /// Ends the stop state with Finished, which leads back to idle.
        /// </summary>
        private static QW stopDone(object o, XW s)
        {
            return new QW((int)EnumerationEvent.Finished, null);
        }

        /// <summary>
        /// Readout always leads on to initialise.
        /// </summary>
        private static QW readoutDone(object o, XW s)
        {
            return new QW((int)EnumerationEvent.Initialise, null);
        }

        /// <summary>
        /// A compare counts as answered when the sequence holds a non-zero value or reports a
        /// collision, provided that it has no errors.
        /// </summary>
        private static QW checkAnswer(object o, XW s)
        {
            /* Comprueba si algún dispositivo ha respondido a la comparación */
            JW.LW mW = (JW.LW)s.State.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");
            // Example: value 0 with a collision and no errors gives Answered. Any errors give
            // NoAnswer, even when a value is present.
            if ((mW.Sequence.get_I() != 0 || mW.Sequence.HasCollisions) && !mW.Sequence.HasErrors) return new QW((int)EnumerationEvent.Answered, null);
            return new QW((int)EnumerationEvent.NoAnswer, null);
        }

        /// <summary>
        /// Initialise always leads on to the first search.
        /// </summary>
        private static QW initialiseDone(object o, XW s)
        {
            return new QW((int)EnumerationEvent.Search, null);
        }

        /// <summary>
        /// Picks what happens after an Abort: a true base.H always ends the run with Terminate.
        /// </summary>
        private QW checkNextProtocol(object o, XW s)
        {
            if (base.H)
            {
                return new QW((int)EnumerationEvent.Terminate, null);
            }

            /* Si hay que auto-detectar el protocolo se pasa al siguiente */
            if (autoDetectProtocol && protocol < Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.Threeway && inputCount > 0)
            {
                // The protocol moves to the next DaliProtocolType value, and Initialise reruns
                // setupStateMW for it. This only happens when auto-detection is on, the protocol
                // is below Threeway and inputCount is non-zero.
                protocol++;
                return new QW((int)EnumerationEvent.Initialise, null);
            }

            // Without auto-detection, or once the conditions above fail, the run stops through
            // verifyLsbMW and the stop state.
            return new QW((int)EnumerationEvent.Terminate, null);
        }

        /// <summary>
        /// Reached after setLsbMW on every Reinitialise; resetting the range makes the next search
        /// command the one-argument form over the full range.
        /// </summary>
        private QW restartSearch(object o, XW s)
        {
            resetRange();
            return new QW((int)EnumerationEvent.Search, null);
        }

        /// <summary>
        /// Checks the reply read back after adding a device at shortAddress.
        /// </summary>
        private QW checkAddedDevice(object o, XW s)
        {
            JW.LW mW = (JW.LW)s.State.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");
            // Two adds without a match trigger recovery. The first failure (retries 0) restarts
            // the range search. A later failure reinitialises and records searchAddress in
            // loopAddress, and a repeat at that same recorded value aborts.
            if (addedCount >= 2)
            {
                // Example: a device at 0x1234 fails twice, so retries becomes 1 and the range
                // restarts. It is found again and fails twice more, so loopAddress becomes 0x1234
                // and the machine reinitialises. The next double failure retries once more, and
                // the one after that aborts.
                if (retries < 1)
                {
                    retries++;
                    resetRange();
                    return new QW((int)EnumerationEvent.Search, null);
                }

                /* Reiniciamos contador de reintentos */
                retries = 0;

                /* Control evento con bucle infinito */
                if (loopAddress != 0xFFFFFFFF && loopAddress == searchAddress)
                {
                    // The log line shows searchAddress padded on the left with zeros to six
                    // characters, followed by shortAddress.
                    switch (protocol)
                    {
                        case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                            log.Error(XIA.H(8838) + searchAddress.ToString(XIA.H(9058)).PadLeft(0x06, '0') + XIA.H(9063) + shortAddress);
                            break;
                        case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                            log.Error(XIA.H(9104) + searchAddress.ToString(XIA.H(9058)).PadLeft(0x06, '0') + XIA.H(9063) + shortAddress);
                            break;
                    }
                    return new QW((int)EnumerationEvent.Abort, null);
                }

                switch (protocol)
                {
                    case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                        log.Error(XIA.H(9316) + searchAddress.ToString(XIA.H(9058)).PadLeft(0x06, '0') + XIA.H(9063) + shortAddress);
                        break;
                    case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                        log.Error(XIA.H(9433) + searchAddress.ToString(XIA.H(9058)).PadLeft(0x06, '0') + XIA.H(9063) + shortAddress);
                        break;
                }

                // Recording the value here is what lets a later failure at the same search value
                // take the Abort branch above.
                loopAddress = searchAddress;

                // Reinitialise runs setLsbMW and then restartSearch, starting the whole search
                // again instead of retrying the same device.
                return new QW((int)EnumerationEvent.Reinitialise, null);
            }

            // A match needs a reply with no errors and a value above 0, and PZ.H must return true
            // with answeredAddress equal to shortAddress.
            if (!mW.Sequence.HasErrors && mW.Sequence.get_I() > 0)
            {
                byte answeredAddress = 0;
                if (PZ.H(mW.Sequence.get_I(), ref answeredAddress, false) && answeredAddress == shortAddress)
                    return new QW((int)EnumerationEvent.Matched, null);
            }
            // Anything else leads back to nodeFoundMW for another add, which raises addedCount
            // toward the limit of 2.
            return new QW((int)EnumerationEvent.AddDevice, null);
        }

        /// <summary>
        /// Adding always moves on to verifying, where setSearchInfoMW builds the read-back
        /// sequence.
        /// </summary>
        private static QW querySent(object o, XW s)
        {
            return new QW((int)EnumerationEvent.QuerySent, null);
        }

        /// <summary>
        /// Decides what to do after an unanswered compare.
        /// </summary>
        private QW checkRaisedRange(object o, XW s)
        {
            if (base.H)
            {
                return new QW((int)EnumerationEvent.Abort, null);
            }

            /* Control de range */
            if (nextAddress >= lowerLimit && nextAddress <= 0xFFFFFF)
            {
                // Still inside the range, so the search goes on with the next probe.
                return new QW((int)EnumerationEvent.Search, null);
            }

            // Example: the first probe at 0xFFFFFF gets no answer, so nextAddress becomes
            // 0x80FFFFFF and leaves the range. With stopAllowed set, the range is reset once and
            // the search starts again. A second run off the top aborts.
            if (stopAllowed)
            {
                /* Indicador para evitar bucle infinito de Mensajes Stop enviados */
                stopAllowed = false;

                /* Resetear variables reinicio busqueda */
                resetRange();

                // stopAllowed is now false, so the next time the search runs off the top it aborts
                // unless an answered compare has re-armed it.
                return new QW((int)EnumerationEvent.Search, null);
            }

            // Abort leads through addingState2MW to terminateState.
            return new QW((int)EnumerationEvent.Abort, null);
        }

        /// <summary>
        /// Decides what to do after an answered compare.
        /// </summary>
        private QW checkNarrowedRange(object o, XW s)
        {
            if (base.H)
            {
                return new QW((int)EnumerationEvent.Abort, null);
            }

            /* Indicador para evitar bucle infinito de Mensajes Stop enviados */
            stopAllowed = stopBeforeSearch;

            // The range has shrunk to the value just probed, so a single random address has been
            // pinned down and the device can be addressed.
            if (searchAddress == lowerLimit)
            {
                // The short address for the found device comes from LineEngine.Devices for the
                // current protocol and index. A value of 0xFF aborts the run.
                shortAddress = LineEngine.Devices.F(protocol, addressIndex);
                if (shortAddress == 0xFF) return new QW((int)EnumerationEvent.Abort, null);
                addedCount = 0;
                // A fresh count lets checkAddedDevice allow two add attempts for this device.
                if (onlyNewDevices)
                    return new QW((int)EnumerationEvent.CheckAddresses, null);
                else
                    return new QW((int)EnumerationEvent.AddDevice, null);
            }
            // The range is not yet down to one value, so the search goes on with the midpoint set
            // by verifyingLsbMW.
            return new QW((int)EnumerationEvent.Search, null);
        }

        /// <summary>
        /// Waiting always returns to the search state.
        /// </summary>
        private static QW waitDone(object o, XW s)
        {
            return new QW((int)EnumerationEvent.Waited, null);
        }

        /// <summary>
        /// The search state's handler: before each compare it checks whether the 13-minute deadline
        /// has passed.
        /// </summary>
        private QW checkTimeout(object o, XW s)
        {
            // Once the current counter value passes readoutTime, the Timeout path is taken and the
            // deadline is renewed.
            if (readoutTime < HighResolutionCounter.MicrosValue)
            {
                return new QW((int)EnumerationEvent.Timeout, null);
            }
            return new QW((int)EnumerationEvent.Compare, null);
        }

        /// <summary>
        /// Registers the device whose short address has just been set.
        /// </summary>
        private QW registerDevice(object o, XW s)
        {
            JW.LW mW = (JW.LW)s.State.ActionStateCondition;
            if (mW == null) throw new NullReferenceException("Error al evaluar MW");
            // A collision skips registration, but the method still returns Reinitialise.
            if (!mW.Sequence.HasCollisions)
            {
                switch (protocol)
                {
                    case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                        // DaliStandard registers without checking HasErrors. For StdBallast the
                        // value does not affect the type, because O ignores it for this protocol.
                        byte I = mW.Sequence.get_I();
                        Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType DaliDeviceType = O(protocol, I);
                        if (DaliDeviceType != Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.None) LineEngine.Devices.K(new RBA(shortAddress, searchAddress, LineEngine.Id, Torverex.Dali.Engine.DaliDeviceState.Online, false, false, DaliDeviceType));
                        break;
                    case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                        // SyrovioInput registers only a reply with no errors, and only when O maps
                        // the value to a known input type.
                        if (!mW.Sequence.HasErrors)
                        {
                            byte I2 = mW.Sequence.get_I();
                            Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType DaliDeviceType2 = O(protocol, I2);
                            // The new device record holds shortAddress, the random address in
                            // searchAddress, the line id, and the Online state.
                            if (DaliDeviceType2 != Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.None) LineEngine.Devices.K(new BCA(shortAddress, searchAddress, LineEngine.Id, Torverex.Dali.Engine.DaliDeviceState.Online, false, false, DaliDeviceType2));
                        }
                        break;
                }
            }

            // Every outcome leads to Reinitialise, so the next device is looked for with a fresh
            // full-range search.
            return new QW((int)EnumerationEvent.Reinitialise, null);
        }

        #endregion
    }
}
