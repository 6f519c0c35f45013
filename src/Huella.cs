/*
 * Runs a fingerprint reader through the Neurotec biometric client to enroll a captured finger or
 * identify it against stored templates, and reports every outcome as a status string in a text box
 * owned by the host form. The constructor builds and configures the client, then loads the stored
 * templates into the client's in-memory gallery. A caller must then call activate, which starts a
 * streaming capture. The SDK completion callbacks are moved back onto the UI thread, and they
 * chain onward: extraction leads to an enroll or identify task, and identify leads to a new
 * capture. The shared subject, subjectFinger and biometricClient fields are replaced along this
 * chain, and dispose releases the licenses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Neurotec.Biometrics;
using Neurotec.Biometrics.Gui;
using Neurotec.Devices;
using Neurotec.Biometrics.Client;
using System.Threading;
using System.IO;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Linq;
using BELDETOR.Biometria.Properties;
using BELDETOR.Dto.HuellaDigital;
using System.Threading.Tasks;
using BELDETOR.Framework.Exceptions;
using System.Diagnostics;
using BELDETOR.Framework.Util.Constants;
using BELDETOR.Biometria.Util;
using BELDETOR.Command.Personal;
using BELDETOR.Dto.Personal;
using BELDETOR.Dto;
using BELDETOR.Command.Huella_Digital;

namespace BELDETOR.Biometria.Inscripcion
{
    /// <summary>
    /// Holds no visible layout of its own. Results go to the host's controls, which the constructor
    /// receives, and the host form is disabled while each callback is being handled.
    /// </summary>
    public class Huella : UserControl
    {
        /// <summary>
        /// Disabled at the start of each completion callback and re-enabled in its finally block.
        /// It is also searched for a label named "lblMensaje" after each status popup.
        /// </summary>
        private Form formaInvocacion;

        private NBiometricClient biometricClient;
        /// <summary>
        /// The subject of the capture in progress. InitializeFingerPrint replaces it, failed enroll
        /// and identify outcomes set it to null, and ObtenerTemplateHuella overwrites it with a
        /// temporary subject.
        /// </summary>
        private NSubject subject;
        private NFinger subjectFinger;

        //CONTROLES QUE MUESTRAN RESULTADOS
        private NFingerView picResultado;
        /// <summary>
        /// Receives the six-field '@'-separated strings built by GetStatusString, plus a few plain
        /// error messages from CreateBiometricClient.
        /// </summary>
        private TextBox txtResultado;
        private TextBox txtId;
        /// <summary>
        /// Its text follows the live Status of subjectFinger through OnAttributesPropertyChanged.
        /// </summary>
        private Label lblQuality;

        /// <summary>
        /// Read by OnExtractionCompleted to choose which task follows a successful extraction.
        /// </summary>
        private BiometricMode biometricMode;
        /// <summary>
        /// Chooses the data source in RefreshDB. Bebe and Persona load from HDBuscaHuellaCmd, and
        /// every other value loads from PersonalObtenerHuellasCmd.
        /// </summary>
        private BiometricSubjectType biometricSubjectType;

        private NDeviceManager deviceManager { get; set; }
        private NFScanner selectedDevice { get; set; }

        /// <summary>
        /// Set to false at the start of CreateBiometricClient and to true once a scanner choice has
        /// been made, even when that choice is null. The constructor then sets it back to false if
        /// FingerScanner is null, so DispositivoConectado reports true only when a scanner was
        /// found.
        /// </summary>
        private bool lectorConectado = false;
        /// <summary>
        /// True only after Utils.ObtainLicenses has returned. dispose checks it so that licenses
        /// are released only when they were obtained.
        /// </summary>
        private bool licenciasActivas = false;
        private bool enrollMode = true;
        /// <summary>
        /// Holds the most recent wait form. Each ShowFormWait call replaces it, and CloseFormWait
        /// closes whichever form it holds at that moment.
        /// </summary>
        private frmWait frm;

        /// <summary>
        /// Collects the CURP of every person whose stored template could not be loaded.
        /// Parallel.ForEach workers in RefreshDB add to it at the same time, which is why each add
        /// takes a lock on the list.
        /// </summary>
        private List<string> huellasErroneas = new List<string>();

        /// <summary>
        /// The ref parameters are stored, so this control writes directly into the host's own
        /// controls. The client must exist before RefreshDB runs, which fixes the order. A missing
        /// scanner does not make construction fail: it only writes a status line, and activate
        /// throws later.
        /// </summary>
        public Huella(ref Form formaInvocacion, ref NFingerView picResultado,
                            ref TextBox txtResultado, ref TextBox txtId, BiometricSubjectType biometricSubjectType)
        {
            InitializeComponent();

            this.formaInvocacion = formaInvocacion;
            this.picResultado = picResultado;
            this.txtResultado = txtResultado;
            this.txtId = txtId;
            this.biometricSubjectType = biometricSubjectType;
            try
            {
                this.biometricClient = CreateBiometricClient();
                // enrollMode starts out true, so this call always clears the gallery and reloads
                // it from the database.
                this.RefreshDB();

                if (huellasErroneas.Count > 0)
                {
                    // Distinct collapses repeated entries, so a person with two corrupt fingers
                    // appears once in the message.
                    var lista = huellasErroneas.Distinct().ToList();
                    string mensaje = "Las huellas dactilares de las siguientes personas se encuentran corruptas, por lo que se sugiere capturarlas nuevamente:" + Environment.NewLine + Environment.NewLine;
                    foreach (var item in lista)
                    {
                        mensaje = mensaje + item + Environment.NewLine;
                    }
                    MessageBox.Show(mensaje);
                }
            }
            catch (AbstractException ex)
            {
                String errorDescription = String.Format("Error Inicializando el Lector Biométrico {0}", ex.Description);
                // With these arguments the text reads "<code>@<description>@0@@0@0": the score is
                // zero, the id is empty, and the hand and finger are zero.
                this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", errorDescription, 0, 0);
                lectorConectado = false;
                throw ex;
            }
            this.deviceManager = this.biometricClient.DeviceManager;
            // FingerScanner is null when no device exists, or when the saved scanner id matches no
            // device that is present.
            if (this.biometricClient.FingerScanner == null)
            {
                String errorDescription = "Error Inicializando el Lector Biométrico";
                this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", errorDescription, 0, 0);
                lectorConectado = false;
            }

        }

        /// <summary>
        /// Builds and returns a new configured client and leaves the assignment to the caller. The
        /// wait form shown here is closed in the finally block on every path. An AbstractException
        /// marks the licenses inactive, writes a message and is rethrown; other exceptions pass
        /// through without setting any text.
        /// </summary>
        private NBiometricClient CreateBiometricClient()
        {
            lectorConectado = false;
            ShowFormWait(frmWait.TipoEstado.Cargando);
            try
            {
                //Obtener licencias
                Utils.ObtainLicenses();
                licenciasActivas = true;

                // On the recovery path in OnExtractionCompleted, this is the old client.
                // deactivate has already reset it and released the licenses, and the
                // ObtainLicenses call above acquires them again.
                if (this.biometricClient != null)
                {
                    this.biometricClient.Reset();
                    this.biometricClient.Cancel();
                }
                // UseDeviceManager makes DeviceManager enumerate the attached scanners used below,
                // and BiometricTypes limits the client to fingers.
                NBiometricClient biometricClient = new NBiometricClient() { UseDeviceManager = true, BiometricTypes = NBiometricType.Finger };
                biometricClient.FingersReturnBinarizedImage = true;
                biometricClient.FingersCalculateNfiq = true;
                biometricClient.Initialize();

                string sProperties = string.Empty;
                // A missing or unreadable setting is ignored and leaves sProperties empty.
                try { sProperties = Properties.Settings.Default.ClientProperties; } catch { }
                NPropertyBag p = NPropertyBag.Parse(sProperties);
                // The property bag is applied after Initialize and before the explicit settings
                // below. Those settings therefore override any same-named property in the bag,
                // which is also why binarized output is set a second time on the next line.
                p.ApplyTo(biometricClient); // apply properties
                biometricClient.FingersReturnBinarizedImage = true;

                biometricClient.FingersTemplateSize = NTemplateSize.Large;

                //Seteamos los parametros del umbral de detección
                biometricClient.MatchingThreshold = 96;
                biometricClient.FingersMatchingSpeed = NMatchingSpeed.Medium;
                // With this on, an enroll that matches a template already in the gallery can
                // finish as DuplicateFound, which OnEnrollCompleted reports separately.
                biometricClient.FingersCheckForDuplicatesWhenCapturing = true;
                biometricClient.FingersFastExtraction = false; //Para que sean más estrictos los parámetros de extracción
                biometricClient.FingersQualityThreshold = 50; //Calidad de template
                biometricClient.MatchingWithDetails = true;
                biometricClient.FingersMaximalRotation = 180f;

                string fScannerId = string.Empty;
                try { fScannerId = Properties.Settings.Default.SelectedFScannerId; } catch { }
                NDevice item = null;
                // A saved id that is not present leaves item null; there is no fallback to another
                // device. For example, a saved id "X" with only device "Y" attached gives a null
                // scanner, while an empty saved id with two devices picks Devices[0].
                if (!string.IsNullOrEmpty(fScannerId))
                {
                    //Cargar el lector especificado anteriormente
                    if (biometricClient.DeviceManager.Devices.Contains(fScannerId))
                    {
                        item = biometricClient.DeviceManager.Devices[fScannerId];
                    }
                }
                else if (biometricClient.DeviceManager.Devices.Count > 0)
                {
                    //Seleccionar el 1er lector que se encuentra
                    item = biometricClient.DeviceManager.Devices[0];
                }
                // Casting null yields null, so the client may end up with no FingerScanner. The
                // constructor and activate both check for this.
                biometricClient.FingerScanner = (NFScanner)item;

                this.lectorConectado = true;
                return biometricClient;
            }
            catch (AbstractException ex)
            {
                licenciasActivas = false;
                this.txtResultado.Text = String.Format("No se pudieron cargar las licencias de los lectores biométricos. Error: {0}", ex.Description);
                throw ex;
            }
            finally
            {
                CloseFormWait();
            }
        }

        private void ClearView()
        {
            if (this.picResultado.Finger != null) this.picResultado.Finger.Image = null;
            this.txtResultado.Text = "";
        }
        /// <summary>
        /// Besides resetting the view, this empties the client's enrolled gallery. RefreshDB has to
        /// reload it before any identification.
        /// </summary>
        private void Clear()
        {
            ClearView();
            if (this.biometricClient != null) this.biometricClient.Clear();
        }
        /// <summary>
        /// Runs on every EnrollMode assignment, even when the value does not change.
        /// </summary>
        private void OnEnrollModeChanged()
        {
            // Clear current list of subjects
            Clear();
        }
        /// <summary>
        /// Unhooks the status handler before dropping the finger, so a late event from the old
        /// finger cannot update the label. It then stops the client and releases the licenses.
        /// AbstractException is swallowed, and the host form is re-enabled in every case.
        /// </summary>
        private void deactivate()
        {
            try
            {
                if (this.subjectFinger != null)
                {
                    this.subjectFinger.PropertyChanged -= new PropertyChangedEventHandler(this.OnAttributesPropertyChanged);
                }

                this.subjectFinger = null;
                this.subject = null;

                this.biometricClient.Reset();
                this.biometricClient.Cancel();
                Utils.ReleaseLicenses();
            }
            catch (AbstractException) { }
            finally
            {
                this.formaInvocacion.Enabled = true;
            }
        }
        /// <summary>
        /// Each call goes through the EnrollMode setter, so every activate clears the gallery.
        /// VerificacionM1 and VerificacionM1N both turn enroll mode off.
        /// </summary>
        private void setMode(BiometricMode biometricMode)
        {
            switch (biometricMode)
            {
                case BiometricMode.Inscripcion:
                    this.EnrollMode = true;
                    break;
                case BiometricMode.VerificacionM1:
                    this.EnrollMode = false;
                    break;
                case BiometricMode.VerificacionM1N:
                    this.EnrollMode = false;
                    break;
            }
            this.biometricMode = biometricMode;
        }
        private string GetStatusString(Utils.ErrorHuella errorCode, int score, string id)
        {
            return GetStatusString(errorCode, score, id, "", 0, 0);
        }
        private string GetStatusString(Utils.ErrorHuella errorCode, int score, string id, String defaultDescription, int iMano, int iDedo)
        {
            return ((int)errorCode).ToString() + "@" + Utils.GetErrorDescription(errorCode, defaultDescription) + "@" + score.ToString() + "@" + id + "@" + iMano.ToString() + "@" + iDedo.ToString();
        }
        /// <summary>
        /// Reloads the gallery in enroll mode every time, but in verification mode only when it is
        /// empty. Right after activate the gallery is empty, so the first capture always triggers a
        /// load.
        /// </summary>
        private void RefreshDB()
        {
            if (EnrollMode || biometricClient.GetCount() == 0)//verificacion Mode 1:N
            {
                this.biometricClient.Clear();
                ExceptionList exceptionList;
                if (biometricSubjectType == BiometricSubjectType.Bebe || biometricSubjectType == BiometricSubjectType.Persona)//Menores
                {
                    HDBuscaHuellaCmd cmd = new HDBuscaHuellaCmd();
                    exceptionList = cmd.Execute();
                    List<HDDigitalHuellaDto> lstHuellas = cmd.GetResultHuella();
                    // Templates are enrolled concurrently into the same client. A template that
                    // fails to parse or enroll records its CURP instead of stopping the load.
                    Parallel.ForEach(lstHuellas, dto =>
                    {
                        // Rows with a zero-length template are skipped without being recorded as
                        // corrupt.
                        if (dto.bHuella.Length > 0)
                        {
                            NSubject subject = new NSubject();
                            try
                            {
                                subject.SetTemplate(new NTemplate(dto.bHuella));
                                // Gallery ids are "CURP|hand|finger", so an identification returns
                                // which hand and finger matched. For example, sCURP "ABC" with
                                // iMano 1 and iDedo 3 gives "ABC|1|3".
                                subject.Id = dto.sCURP + "|" + dto.iMano.ToString() + "|" + dto.iDedo.ToString();
                                biometricClient.Enroll(subject);
                            }
                            catch (Exception)
                            {
                                lock (huellasErroneas)
                                {
                                    huellasErroneas.Add(dto.sCURP);
                                }
                            }
                        }
                    });
                }
                else
                {
                    PersonalObtenerHuellasCmd personalCmd = new PersonalObtenerHuellasCmd();
                    exceptionList = personalCmd.Execute();
                    List<PersonalHuellaDigitalExtendedDto> lstPersonalHuellas = personalCmd.GetResultHuella();
                    Parallel.ForEach(lstPersonalHuellas, dto =>
                    {
                        if (dto.bHuella.Length > 0)
                        {
                            NSubject subject = new NSubject();
                            try
                            {
                                subject.SetTemplate(new NTemplate(dto.bHuella));
                                subject.Id = dto.sCurp + "|" + dto.icveMano.ToString() + "|" + dto.icveDedo.ToString();
                                biometricClient.Enroll(subject);
                            }
                            catch (Exception)
                            {
                                lock (huellasErroneas)
                                {
                                    huellasErroneas.Add(dto.sCurp);
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs CreateTemplate synchronously and returns true only for status Ok. Any exception
        /// from the SDK is rethrown as FatalErrorException carrying the original message.
        /// </summary>
        private bool HuellaValida(NSubject subject)
        {
            bool valida = false;
            try
            {
                NBiometricStatus status = this.biometricClient.CreateTemplate(subject);
                valida = status == NBiometricStatus.Ok;
            }
            catch (Exception ex)
            {
                throw new FatalErrorException(String.Format("Error obteniendo template: {0}", ex.Message));
            }
            return valida;
        }

        /// <summary>
        /// Property events can arrive off the UI thread, so the label update is posted with
        /// BeginInvoke. The status value is read when the event fires and passed along as the
        /// argument.
        /// </summary>
        private void OnAttributesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                if (this.subjectFinger != null)
                {
                    this.BeginInvoke(new Action<NBiometricStatus>(delegate(NBiometricStatus status) { this.lblQuality.Text = status.ToString(); }), this.subjectFinger.Status);
                }
            }
        }
        private void OnExtractionCompleted(IAsyncResult r)
        {
            // SDK callbacks arrive off the UI thread, so the method re-posts itself with the same
            // result and does the work on the second pass. The host form is disabled on that
            // pass and re-enabled in the finally.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(OnExtractionCompleted), r);
            }
            else
            {
                formaInvocacion.Enabled = false;
                Cursor.Current = Cursors.WaitCursor;
                // The status drives the branches below. Canceled returns quietly, other failures
                // rebuild the client, and Ok continues to enroll or identify.
                NBiometricTask task = this.biometricClient.EndPerformTask(r);
                NBiometricStatus status = task.Status;
                try
                {
                    // Blocks the UI thread for about 1.2 seconds while the translated status and a
                    // beep are shown.
                    ShowFormWait("OnExtractionCompleted", status);

                    if (status == NBiometricStatus.Canceled)
                    {
                        return;
                    }
                    if (status != NBiometricStatus.Ok)
                    {
                        string txtError = String.Format("Extracción fallida: {0}", status.ToString());
                        this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", txtError, 0, 0);
                        // deactivate releases the licenses and cancels the client. The new client
                        // must be stored in the field before InitializeFingerPrint, which reads
                        // the field.
                        this.deactivate();
                        //Para evitar el error de COM+, se reconstruye la clase del biometricClient cuando ocurre una excepción al hacer captura de la huella
                        this.biometricClient = CreateBiometricClient();
                        //Volvemos a inicializar el lector de huella dactilar
                        InitializeFingerPrint();
                        return;
                    }
                    // Runs CreateTemplate again on the subject that the capture task has already
                    // processed. If it does not return Ok, no follow-up task starts and capture is
                    // not restarted.
                    if (HuellaValida(subject))
                    {
                        if (subject.GetTemplateBuffer() != null)
                        {
                            // Called before enroll so that the duplicate check compares against
                            // freshly loaded templates.
                            RefreshDB();

                            // Only Inscripcion and VerificacionM1N start a follow-up task. For
                            // VerificacionM1 nothing further is started from here.
                            switch (biometricMode)
                            {
                                case BiometricMode.Inscripcion:
                                    // The enrollment id is whatever the host's txtId holds at this
                                    // moment. A blank id produces Enrolamiento_Sin_Id in
                                    // OnEnrollCompleted.
                                    subject.Id = txtId.Text;
                                    NBiometricTask nBiometricTaskEnroll = biometricClient.CreateTask(NBiometricOperations.Enroll, subject);
                                    this.biometricClient.BeginPerformTask(nBiometricTaskEnroll, new AsyncCallback(this.OnEnrollCompleted), null);
                                    break;
                                case BiometricMode.VerificacionM1N:
                                    NBiometricTask nBiometricTaskIdentify = this.biometricClient.CreateTask(NBiometricOperations.Identify, subject);
                                    this.biometricClient.BeginPerformTask(nBiometricTaskIdentify, new AsyncCallback(this.OnIdentifyDone), null);
                                    break;
                            }
                        }
                        else
                        {
                            string txtError = "Imagen capturada es de baja calidad";
                            this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", txtError, 0, 0);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string txtError = String.Format("Error de Extracción: {0}", ex.Message);
                    this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", txtError, 0, 0);
                    return;
                }
                finally
                {
                    this.formaInvocacion.Enabled = true;
                }
            }
        }
        /// <summary>
        /// Re-posts itself onto the UI thread in the same way as OnExtractionCompleted, then turns
        /// the enroll status into a status string. Every outcome except Ok and Canceled drops the
        /// current subject and finger. Capture is not restarted here, so another capture needs
        /// another activate.
        /// </summary>
        private void OnEnrollCompleted(IAsyncResult r)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(OnEnrollCompleted), r);
            }
            else
            {
                formaInvocacion.Enabled = false;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    NBiometricTask task = this.biometricClient.EndPerformTask(r);
                    NBiometricStatus status = task.Status;
                    r = null;

                    ShowFormWait("OnEnrollCompleted", status);

                    if (status == NBiometricStatus.Canceled)
                    {
                        return;
                    }

                    switch (status)
                    {
                        case NBiometricStatus.Ok:
                            // An Ok enroll is accepted only if the subject still produces a valid
                            // template. Otherwise it is reported as a device error.
                            if (HuellaValida(subject))
                            {
                                this.txtResultado.Text = String.Format("Calidad: {0}", subjectFinger.Objects[0].Quality);
                                if (subject.Id.Trim() == "")
                                {
                                    this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Enrolamiento_Sin_Id, 0, subject.Id);
                                }
                                else
                                {
                                    // A successful enrollment is reported with the Identificado
                                    // code and the id that was enrolled.
                                    this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Identificado, 0, subject.Id);

                                }
                            }
                            else
                            {
                                this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", status.ToString(), 0, 0);
                                subject = null;
                                subjectFinger = null;
                                return;
                            }
                            break;
                        case NBiometricStatus.InvalidId:
                            this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Enrolamiento_Sin_Id, 0, subject.Id);
                            subject = null;
                            subjectFinger = null;
                            break;
                        case NBiometricStatus.DuplicateFound:
                            // Carries the captured subject's id, with a fixed description as the
                            // default text.
                            this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Enrolamiento_Con_Duplicado_Encontrado, 0, subject.Id, "Huella Enrolada Previamente", 0, 0);
                            subject = null;
                            subjectFinger = null;
                            break;
                        default:
                            this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", status.ToString(), 0, 0);
                            subject = null;
                            subjectFinger = null;
                            break;
                    }
                }
                catch (Exception)
                {
                    this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, subject.Id);
                    subject = null;
                    subjectFinger = null;
                }
                finally
                {
                    this.formaInvocacion.Enabled = true;
                    Cursor.Current = Cursors.Default;
                }
            }
        }
        /// <summary>
        /// After the usual marshaling onto the UI thread, this reports the identify result and then
        /// always restarts capture in the finally block. RefreshDB runs first; in verification mode
        /// it reloads only when the gallery has been emptied.
        /// </summary>
        private void OnIdentifyDone(IAsyncResult r)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(OnIdentifyDone), r);
            }
            else
            {
                formaInvocacion.Enabled = false;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    //De cargan de nuevo las huellas, con nuevos datos para comparacion
                    RefreshDB();

                    NBiometricTask task = this.biometricClient.EndPerformTask(r);
                    NBiometricStatus status = task.Status;

                    ShowFormWait("OnIdentifyDone", status);

                    switch (status)
                    {
                        case NBiometricStatus.Ok:
                            // Picks the highest-scoring match. For example, results with scores 80
                            // and 140 report the id and score of the 140 match, in the
                            // "CURP|hand|finger" form stored by RefreshDB.
                            NMatchingResult matchingResult = subject.MatchingResults.OrderByDescending(x => x.Score).First();
                            this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Identificado, matchingResult.Score, matchingResult.Id);
                            break;
                        case NBiometricStatus.Canceled:
                            // Unlike the extraction and enroll callbacks, a cancelled
                            // identification is written to the result box.
                            this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Identificacion_Cancelada, 0, "");
                            subject = null;
                            subjectFinger = null;
                            break;
                        case NBiometricStatus.MatchNotFound:
                            // The id field carries the literal text "No identificado." so the host
                            // still receives six fields.
                            this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.No_Identificado, 0, "No identificado.");
                            subject = null;
                            subjectFinger = null;
                            break;
                        default:
                            this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", "Identificación Fallida: " + status.ToString(), 0, 0);
                            subject = null;
                            subjectFinger = null;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", ex.Message, 0, 0);
                }
                finally
                {
                    this.formaInvocacion.Enabled = true;
                    // Capture restarts after every identify outcome, including cancel and
                    // exceptions. Identification therefore keeps scanning until a capture is
                    // cancelled or the control is deactivated. A failed restart has already written
                    // its status text, so its FatalException goes no further.
                    try { InitializeFingerPrint(); } catch (FatalException) { }
                    Cursor.Current = Cursors.Default;
                }
            }
        }
        /// <summary>
        /// Forces a window handle to exist. InvokeRequired and BeginInvoke, which every SDK
        /// callback relies on, need a handle even when this control is never placed on a form.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblQuality = new Label();
            if (!IsHandleCreated)
                CreateHandle();
        }

        /// <summary>
        /// Tears down the previous finger, cancels any scanner or client work, builds a new subject
        /// with one streaming finger, binds it to the view, and starts an asynchronous Capture plus
        /// CreateTemplate task that ends in OnExtractionCompleted. It requires a non-null
        /// FingerScanner, because the cancel call comes before the try. A failure to start the task
        /// writes a status line and throws FatalException.
        /// </summary>
        private void InitializeFingerPrint()
        {
            if (subjectFinger != null)
                subjectFinger.PropertyChanged -= new PropertyChangedEventHandler(this.OnAttributesPropertyChanged);
            subjectFinger = null;
            subject = null;

            biometricClient.FingerScanner.Cancel();
            biometricClient.Cancel();

            subjectFinger = new NFinger();
            // Stream capture lets the bound view show the finger live while it is on the reader.
            subjectFinger.CaptureOptions = NBiometricCaptureOptions.Stream;
            subject = new NSubject();
            subject.Fingers.Add(subjectFinger);
            subjectFinger.PropertyChanged += new PropertyChangedEventHandler(this.OnAttributesPropertyChanged);
            picResultado.Finger = subjectFinger;
            // The view shows the processed result image rather than the raw capture.
            picResultado.ShownImage = ShownImage.Result;
            try
            {
                NBiometricTask task = this.biometricClient.CreateTask(NBiometricOperations.Capture | NBiometricOperations.CreateTemplate, subject);
                this.biometricClient.BeginPerformTask(task, new AsyncCallback(this.OnExtractionCompleted), null);
            }
            catch (Exception ex)
            {
                string mensaje = String.Format("Error de Extracción: {0}", ex.Message);
                this.txtResultado.Text = GetStatusString(Utils.ErrorHuella.Error_Dispositivo, 0, "", mensaje, 0, 0);
                throw new FatalException(mensaje);
            }

        }
        /// <summary>
        /// Creates a new wait form every time and stores it in frm. Refresh paints it right away,
        /// because the UI thread stays busy with the work that follows.
        /// </summary>
        private void ShowFormWait(frmWait.TipoEstado estado)
        {
            frm = new frmWait();
            frm.setEstado(estado);
            frm.Show();
            frm.Refresh();
        }
        /// <summary>
        /// Translates the status into Spanish text; a status not listed leaves the text empty. It
        /// then prefixes the text by event name and beeps. An unknown event name gets no prefix and
        /// no beep. The popup stays up for 1.2 seconds, after which the host's "lblMensaje" label
        /// is reset to the waiting prompt.
        /// </summary>
        private void ShowFormWait(string evento, NBiometricStatus status)
        {
            string mensajeError = string.Empty;
            switch (status)
            {
                case NBiometricStatus.BadDynamicRange: mensajeError = "Mala gama dinámica"; break;
                case NBiometricStatus.BadExposure: mensajeError = "Mala exposición"; break;
                case NBiometricStatus.BadObject: mensajeError = "Mal Objeto"; break;
                case NBiometricStatus.BadObjectSequence: mensajeError = "Secuencia de objetos erróneos"; break;
                case NBiometricStatus.BadPosition: mensajeError = "Mal posición"; break;
                case NBiometricStatus.BadSharpness: mensajeError = "Mala nitidez"; break;
                case NBiometricStatus.BadSize: mensajeError = "Mal tamaño"; break;
                case NBiometricStatus.BadSpeed: mensajeError = "Mala velocidad"; break;
                case NBiometricStatus.Canceled: mensajeError = "Cancelado"; break;
                case NBiometricStatus.CaptureError: mensajeError = "Error de captura"; break;
                case NBiometricStatus.CleaningNeeded: mensajeError = "Limpieza necesaria"; break;
                case NBiometricStatus.CommunicationError: mensajeError = "Error de comunicación"; break;
                case NBiometricStatus.Conflict: mensajeError = "Conflicto"; break;
                case NBiometricStatus.DuplicateFound: mensajeError = "Se han encontrado duplicados"; break;
                case NBiometricStatus.DuplicateId: mensajeError = "Identificador duplicado"; break;
                case NBiometricStatus.IdNotFound: mensajeError = "Identificador no encontrado"; break;
                case NBiometricStatus.IncompatibleSamples: mensajeError = "Muestras incompatibles"; break;
                case NBiometricStatus.IncompatibleSource: mensajeError = "Fuente incompatible"; break;
                case NBiometricStatus.InternalError: mensajeError = "Error interno"; break;
                case NBiometricStatus.InvalidFieldValue: mensajeError = "Valor de campo no válido"; break;
                case NBiometricStatus.InvalidId: mensajeError = "Identificación invalida"; break;
                case NBiometricStatus.InvalidOperation: mensajeError = "Operaciones no válidas"; break;
                case NBiometricStatus.InvalidPropertyValue: mensajeError = "Valor de propiedad incorrecto"; break;
                case NBiometricStatus.InvalidQuery: mensajeError = "Consulta no válida"; break;
                case NBiometricStatus.InvalidSampleResolution: mensajeError = "Resolución de muestra no válida"; break;
                case NBiometricStatus.MatchNotFound: mensajeError = "No se encontró coincidencias"; break;
                case NBiometricStatus.None: mensajeError = "Ninguna"; break;
                case NBiometricStatus.ObjectMissing: mensajeError = "Objeto ausente"; break;
                case NBiometricStatus.ObjectNotFound: mensajeError = "Objeto no encontrado"; break;
                case NBiometricStatus.ObjectsNotRemoved: mensajeError = "Objetos no eliminados"; break;
                case NBiometricStatus.Ok: mensajeError = "Correcto"; break;
                case NBiometricStatus.OperationNotActivated: mensajeError = "Operación no activada"; break;
                case NBiometricStatus.OperationNotSupported: mensajeError = "Operación no admitida"; break;
                case NBiometricStatus.SourceError: mensajeError = "Error de origen"; break;
                case NBiometricStatus.SourceMissing: mensajeError = "Ausencia de código fuente"; break;
                case NBiometricStatus.SourceNotFound: mensajeError = "Fuente no encontrada"; break;
                case NBiometricStatus.SpoofDetected: mensajeError = "Parodia detectada"; break;
                case NBiometricStatus.Timeout: mensajeError = "Se acabó el tiempo"; break;
                case NBiometricStatus.TooClose: mensajeError = "Demasiado cerca"; break;
                case NBiometricStatus.TooEast: mensajeError = "Demasiado al este"; break;
                case NBiometricStatus.TooFar: mensajeError = "Muy lejos"; break;
                case NBiometricStatus.TooFast: mensajeError = "Demasiado rapido"; break;
                case NBiometricStatus.TooFewFeatures: mensajeError = "Demasiado pocas funciones"; break;
                case NBiometricStatus.TooFewObjects: mensajeError = "Muy pocos objetos"; break;
                case NBiometricStatus.TooFewSamples: mensajeError = "Muy pocas muestras"; break;
                case NBiometricStatus.TooHard: mensajeError = "Demasiado duro"; break;
                case NBiometricStatus.TooLong: mensajeError = "Demasiado largo"; break;
                case NBiometricStatus.TooManyObjects: mensajeError = "Demasiados Objetos"; break;
                case NBiometricStatus.TooNarrow: mensajeError = "Demasiado estrecho"; break;
                case NBiometricStatus.TooNorth: mensajeError = "Demasiado norte"; break;
                case NBiometricStatus.TooShort: mensajeError = "Demasiado corto"; break;
                case NBiometricStatus.TooSkewed: mensajeError = "Demasiado asfixiado"; break;
                case NBiometricStatus.TooSlow: mensajeError = "Demasiado lento"; break;
                case NBiometricStatus.TooSoft: mensajeError = "Muy suave"; break;
                case NBiometricStatus.TooSouth: mensajeError = "Demasiado sur"; break;
                case NBiometricStatus.TooWest: mensajeError = "Demasiado occidental"; break;
                case NBiometricStatus.TooWide: mensajeError = "Demasiado ancho"; break;
                case NBiometricStatus.WrongDirection: mensajeError = "Dirección incorrecta"; break;
                case NBiometricStatus.WrongHand: mensajeError = "Mano equivocada"; break;
                default: break;
            }

            switch (evento)
            {
                case "OnExtractionCompleted":
                    mensajeError = "Extracción: " + mensajeError;
                    if (status == NBiometricStatus.Ok)//finger detected
                    {
                        // Console.Beep takes a frequency in hertz and a duration in milliseconds.
                        // A detected finger gives a short 750 Hz tone.
                        Console.Beep(750, 150);
                    }
                    break;
                case "OnIdentifyDone":
                    mensajeError = "Indentificación: " + mensajeError;
                    if (status == NBiometricStatus.Ok)
                    {
                        // Success gives a 1700 Hz tone for 0.8 seconds, and any other status a 400
                        // Hz tone for 1.2 seconds. The enroll branch below uses the same pair.
                        Console.Beep(1700, 800);
                    }
                    else
                    {
                        Console.Beep(400, 1200);
                    }
                    break;
                case "OnEnrollCompleted":
                    mensajeError = "Enrolamiento: " + mensajeError;
                    if (status == NBiometricStatus.Ok)
                    {
                        Console.Beep(1700, 800);
                    }
                    else
                    {
                        Console.Beep(400, 1200);
                    }
                    break;
            }

            frm = new frmWait();
            frm.setMensaje(mensajeError);
            frm.Show();
            frm.Refresh();
            // Sleeps on the UI thread, so nothing repaints or responds until the popup closes. The
            // calling callbacks have already disabled the host form.
            Thread.Sleep(1200);
            frm.Close();

            // Searches the host's whole control tree. If no label with that name exists, the reset
            // is skipped.
            Label lblMensaje = formaInvocacion.Controls.Find("lblMensaje", true).FirstOrDefault() as Label;
            if (lblMensaje != null) lblMensaje.Text = "Esperando huella dactilar...";
        }
        private void CloseFormWait()
        {
            if (frm != null) frm.Close();
        }
        public bool DispositivoConectado()
        {
            return lectorConectado;
        }
        /// <summary>
        /// The setter always clears the view and the client's gallery, so changing the mode forces
        /// the next RefreshDB to reload.
        /// </summary>
        public bool EnrollMode
        {
            get { return enrollMode; }
            set
            {
                enrollMode = value;
                OnEnrollModeChanged();
            }
        }

        /// <summary>
        /// Shown as a separate public method from the inherited Dispose. It calls deactivate only
        /// when licenses were obtained, with the unloading wait form visible during the release.
        /// </summary>
        public void dispose()
        {
            ShowFormWait(frmWait.TipoEstado.Descargando);
            if (licenciasActivas) deactivate();
            CloseFormWait();
        }
        /// <summary>
        /// The order matters. setMode clears the gallery, the checks close the wait form before
        /// each throw, and InitializeFingerPrint starts the capture chain. A missing client or
        /// scanner throws FatalException before any capture begins.
        /// </summary>
        public void activate(BiometricMode modo)
        {
            ShowFormWait(frmWait.TipoEstado.Cargando);
            setMode(modo);
            if (this.biometricClient == null)
            {
                CloseFormWait();
                throw new FatalException("Cliente Biométrico No Inicializado");
            }
            if (this.biometricClient.FingerScanner == null)
            {
                CloseFormWait();
                throw new FatalException("Lector de huella No Habilitado");
            }
            InitializeFingerPrint();
            CloseFormWait();
        }
        /// <summary>
        /// Builds a temporary subject from the image currently in the view and creates its template
        /// synchronously. It returns the template bytes, or null when there is no image or the
        /// status is not Ok. It replaces this.subject. Any failure, including a null Finger on the
        /// view, surfaces as FatalErrorException.
        /// </summary>
        public Byte[] ObtenerTemplateHuella()
        {
            Byte[] templateBuffer = null;
            try
            {
                //se recupera el bitmap de la huella
                if (picResultado.Finger.Image != null)
                {
                    NFinger fingerTemp = new NFinger() { Image = picResultado.Finger.Image };
                    subject = new NSubject();
                    subject.Fingers.Add(fingerTemp);

                    try
                    {
                        NBiometricStatus status = this.biometricClient.CreateTemplate(subject);
                        if (status == NBiometricStatus.Ok)
                        {
                            templateBuffer = subject.GetTemplateBuffer().ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new FatalException(String.Format("Error obteniendo template: {0}", ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new FatalErrorException(String.Format("Error obteniendo template: {0}", ex.Message));
            }
            return templateBuffer;
        }
        /// <summary>
        /// Cancels the client's running task. When the extraction callback then sees Canceled, it
        /// returns without starting a new capture.
        /// </summary>
        public void CancelarCaptura()
        {
            biometricClient.Cancel();
        }

        /// <summary>
        /// Formats the description, stack trace, source and target site of an AbstractException
        /// between separator lines, then appends the block through WriteLog.
        /// </summary>
        private void LogError(AbstractException ex)
        {
            string mensaje = string.Empty;
            mensaje += Environment.NewLine;
            mensaje += "-----------------------------------------------------------";
            mensaje += Environment.NewLine;
            mensaje += String.Format("Message: {0}", ex.Description);
            mensaje += Environment.NewLine;
            mensaje += String.Format("StackTrace: {0}", ex.StackTrace);
            mensaje += Environment.NewLine;
            mensaje += String.Format("Source: {0}", ex.Source);
            mensaje += Environment.NewLine;
            mensaje += String.Format("TargetSite: {0}", ex.TargetSite.ToString());
            mensaje += Environment.NewLine;
            mensaje += "-----------------------------------------------------------";
            mensaje += Environment.NewLine;

            WriteLog(mensaje);
        }
        /// <summary>
        /// Has the same layout as the AbstractException overload, but reads Message instead of
        /// Description.
        /// </summary>
        private void LogError(Exception ex)
        {
            string mensaje = string.Empty;
            mensaje += Environment.NewLine;
            mensaje += "-----------------------------------------------------------";
            mensaje += Environment.NewLine;
            mensaje += String.Format("Message: {0}", ex.Message);
            mensaje += Environment.NewLine;
            mensaje += String.Format("StackTrace: {0}", ex.StackTrace);
            mensaje += Environment.NewLine;
            mensaje += String.Format("Source: {0}", ex.Source);
            mensaje += Environment.NewLine;
            mensaje += String.Format("TargetSite: {0}", ex.TargetSite.ToString());
            mensaje += Environment.NewLine;
            mensaje += "-----------------------------------------------------------";
            mensaje += Environment.NewLine;

            WriteLog(mensaje);
        }
        /// <summary>
        /// Appends to one file per day, named from the current short date with '/' replaced by '-'
        /// because file names cannot contain '/'. Each entry is prefixed with the long time. The
        /// date text depends on the current culture. StreamWriter throws if the directory does not
        /// exist.
        /// </summary>
        private void WriteLog(string mensaje)
        {
            using (StreamWriter sLog = new StreamWriter("C:\\BELDETORLog\\BiometricLog " + DateTime.Now.ToShortDateString().Replace("/", "-") + ".txt", true))
            {
                sLog.WriteLine(DateTime.Now.ToLongTimeString() + " - " + mensaje);
                sLog.Close();
            }
        }

    }
}
