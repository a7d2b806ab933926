/*
 * Maps a string key and a language name to a piece of UI text held in a fixed in-memory table. T
 * reads the game's current language on every call and passes it to Get. Get looks the key up in
 * Strings, then picks one column of that row through LangIndex. LangIndex turns the language name
 * into a position in Langs, and that position is used directly as the index into the row, so Langs
 * and every row must stay aligned. The shown code never modifies either table after the static
 * initializer builds it, so lookups may run in any order and keep no state between calls.
 */
using System.Collections.Generic;
using RoR2;

namespace CheepSave
{
    /// <summary>
    /// Localised UI strings, chosen by the game's current language name.
    /// Every entry is an 11-element array in the order of Langs. en sits in slot 0, so anything
    /// unknown falls back to English. Unknown keys come back as Prefix + key.
    /// </summary>
    internal static class Loc
    {
        /// <summary>
        /// Marker placed in front of a key that has no entry, so a missing translation appears as
        /// visible raw text instead of an empty label. For example, Get("MISSING", "de") returns
        /// "CHEEPSAVE_MISSING", and so does any other language.
        /// </summary>
        public const string Prefix = "CHEEPSAVE_";

        /// <summary>
        /// Lower-case language codes. A code's position here is the column it reads in every row of
        /// Strings. Adding a language means appending its code here and its translation at the same
        /// position in every row. A row that is too short throws IndexOutOfRangeException in Get
        /// for that language. Input is lower-cased before comparison, so these entries must stay
        /// lower-case or they can never match.
        /// </summary>
        private static readonly string[] Langs =
            { "en", "ru", "de", "es", "fr", "it", "pt", "tr", "ja", "ko", "zh" };

        /// <summary>
        /// Keys are upper-case identifiers compared with the default ordinal, case-sensitive
        /// comparer, so "save" does not find "SAVE" and comes back as the prefixed marker. The
        /// initializer uses indexer syntax, which assigns rather than adds: a key written twice
        /// silently keeps its last array instead of throwing at startup. Entries such as STAGE_OF,
        /// VERSION, LOOP, SAVED, WRONG_MODE and ERROR contain composite-format placeholders ({0},
        /// plus {1} in STAGE_OF), and lookups return them unfilled.
        /// </summary>
        private static readonly Dictionary<string, string[]> Strings = new Dictionary<string, string[]>
        {
            ["SAVE"] = new[] { "Save game", "Сохранить игру", "Spiel speichern", "Guardar partida", "Sauvegarder la partie", "Salva partita", "Salvar jogo", "Oyunu kaydet",
                "ゲームをセーブ", "게임 저장", "保存游戏" },
            ["SAVED_SHORT"] = new[] { "Game saved", "Игра сохранена", "Spiel gespeichert", "Partida guardada", "Partie sauvegardée", "Partita salvata", "Jogo salvo", "Oyun kaydedildi",
                "セーブしました", "저장됨", "已保存" },
            ["LOAD"] = new[] { "Load game", "Загрузить игру", "Spiel laden", "Cargar partida", "Charger la partie", "Carica partita", "Carregar jogo", "Oyunu yükle",
                "ゲームをロード", "게임 불러오기", "读取游戏" },
            ["LOAD_DESC"] = new[] { "Continue a saved run.", "Продолжить сохранённый забег.", "Einen gespeicherten Lauf fortsetzen.", "Continúa una partida guardada.", "Reprendre une partie sauvegardée.",
                "Continua una partita salvata.", "Continue uma partida salva.", "Kayıtlı bir oyuna devam et.", "セーブしたランを再開します。", "저장된 런을 이어서 합니다.", "继续已保存的游戏。" },
            ["TAB_SOLO"] = new[] { "Single player", "Одиночная игра", "Einzelspieler", "Un jugador", "Solo", "Giocatore singolo", "Um jogador", "Tek oyunculu",
                "シングルプレイ", "싱글 플레이", "单人游戏" },
            ["TAB_MULTI"] = new[] { "Multiplayer", "Совместная игра", "Mehrspieler", "Multijugador", "Multijoueur", "Multigiocatore", "Multijogador", "Çok oyunculu",
                "マルチプレイ", "멀티 플레이", "多人游戏" },
            ["DELETE"] = new[] { "Delete", "Удалить", "Löschen", "Eliminar", "Supprimer", "Elimina", "Excluir", "Sil",
                "削除", "삭제", "删除" },
            ["CONFIRM_DELETE"] = new[] { "Really delete?", "Точно удалить?", "Wirklich löschen?", "¿Eliminar de verdad?", "Vraiment supprimer ?", "Eliminare davvero?", "Excluir mesmo?", "Gerçekten silinsin mi?",
                "本当に削除？", "정말 삭제할까요?", "确定删除？" },
            ["CLOSE"] = new[] { "Close", "Закрыть", "Schließen", "Cerrar", "Fermer", "Chiudi", "Fechar", "Kapat",
                "閉じる", "닫기", "关闭" },
            ["CANCEL"] = new[] { "Cancel", "Отмена", "Abbrechen", "Cancelar", "Annuler", "Annulla", "Cancelar", "İptal",
                "キャンセル", "취소", "取消" },
            ["NO_SAVES"] = new[] { "No saves yet. Press Esc during a run and choose \"Save game\".", "Сохранений пока нет. Нажмите Esc во время забега и выберите «Сохранить игру».", "Noch keine Spielstände. Drücke im Lauf Esc und wähle „Spiel speichern“.", "Aún no hay partidas guardadas. Pulsa Esc durante una partida y elige «Guardar partida».", "Aucune sauvegarde. Appuyez sur Échap pendant une partie et choisissez « Sauvegarder la partie ».", "Nessun salvataggio. Premi Esc durante una partita e scegli «Salva partita».", "Nenhum jogo salvo. Pressione Esc durante uma partida e escolha \"Salvar jogo\".", "Henüz kayıt yok. Oyun sırasında Esc'ye basıp \"Oyunu kaydet\"i seçin.",
                "セーブデータはまだありません。ラン中にEscを押して「ゲームをセーブ」を選んでください。", "저장된 게임이 없습니다. 플레이 중 Esc를 누르고 \"게임 저장\"을 선택하세요.", "暂无存档。游戏中按 Esc 并选择“保存游戏”。" },
            ["STAGE_OF"] = new[] { "Stage {0} · {1}", "Этап {0} · {1}", "Stufe {0} · {1}", "Etapa {0} · {1}", "Niveau {0} · {1}", "Livello {0} · {1}", "Fase {0} · {1}", "Aşama {0} · {1}",
                "ステージ{0} · {1}", "스테이지 {0} · {1}", "第{0}关 · {1}" },
            ["VERSION"] = new[] { "version {0}", "версия {0}", "Version {0}", "versión {0}", "version {0}", "versione {0}", "versão {0}", "sürüm {0}",
                "バージョン {0}", "버전 {0}", "版本 {0}" },
            ["STAGE"] = new[] { "Stage", "Этап", "Stufe", "Etapa", "Niveau", "Livello", "Fase", "Aşama",
                "ステージ", "스테이지", "关卡" },
            ["LOOP"] = new[] { "Loop {0}", "Петля {0}", "Schleife {0}", "Ciclo {0}", "Boucle {0}", "Ciclo {0}", "Ciclo {0}", "Döngü {0}",
                "ループ{0}", "루프 {0}", "第{0}轮" },
            ["MODE"] = new[] { "Mode", "Режим", "Modus", "Modo", "Mode", "Modalità", "Modo", "Mod",
                "モード", "모드", "模式" },
            ["DIFFICULTY"] = new[] { "Difficulty", "Сложность", "Schwierigkeit", "Dificultad", "Difficulté", "Difficoltà", "Dificuldade", "Zorluk",
                "難易度", "난이도", "难度" },
            ["TIME"] = new[] { "Time", "Время", "Zeit", "Tiempo", "Temps", "Tempo", "Tempo", "Süre",
                "時間", "시간", "时间" },
            ["LEVEL"] = new[] { "Team level", "Уровень команды", "Teamstufe", "Nivel del equipo", "Niveau de l'équipe", "Livello squadra", "Nível da equipe", "Takım seviyesi",
                "チームレベル", "팀 레벨", "队伍等级" },
            ["SAVED_AT"] = new[] { "Saved", "Сохранено", "Gespeichert", "Guardado", "Sauvegardé", "Salvato", "Salvo em", "Kaydedildi",
                "セーブ日時", "저장 시각", "保存时间" },
            ["PLAYERS"] = new[] { "Players", "Игроки", "Spieler", "Jugadores", "Joueurs", "Giocatori", "Jogadores", "Oyuncular",
                "プレイヤー", "플레이어", "玩家" },
            ["ARTIFACTS"] = new[] { "Artifacts", "Артефакты", "Artefakte", "Artefactos", "Artefacts", "Artefatti", "Artefatos", "Eserler",
                "アーティファクト", "아티팩트", "神器" },
            ["NONE"] = new[] { "none", "нет", "keine", "ninguno", "aucun", "nessuno", "nenhum", "yok",
                "なし", "없음", "无" },
            ["ITEMS"] = new[] { "Items", "Предметы", "Gegenstände", "Objetos", "Objets", "Oggetti", "Itens", "Eşyalar",
                "アイテム", "아이템", "物品" },
            ["EQUIPMENT"] = new[] { "Equipment", "Снаряжение", "Ausrüstung", "Equipamiento", "Équipement", "Equipaggiamento", "Equipamento", "Ekipman",
                "装備", "장비", "主动装备" },
            ["ALLIES"] = new[] { "Allies", "Союзники", "Verbündete", "Aliados", "Alliés", "Alleati", "Aliados", "Müttefikler",
                "仲間", "아군", "盟友" },
            ["GOLD"] = new[] { "Gold", "Золото", "Gold", "Oro", "Or", "Oro", "Ouro", "Altın",
                "ゴールド", "골드", "金币" },
            ["VOID"] = new[] { "Void coins", "Монеты Пустоты", "Leeremünzen", "Monedas del Vacío", "Pièces du Néant", "Monete del Vuoto", "Moedas do Vazio", "Boşluk paraları",
                "ボイドコイン", "공허 코인", "虚空币" },
            ["SELECTED"] = new[] { "Selected save: {0}", "Выбрано сохранение: {0}", "Gewählter Spielstand: {0}", "Partida elegida: {0}", "Sauvegarde choisie : {0}", "Salvataggio scelto: {0}", "Jogo salvo escolhido: {0}", "Seçilen kayıt: {0}",
                "選択したセーブ：{0}", "선택한 저장: {0}", "已选存档：{0}" },
            ["HINT_LOBBY"] = new[] { "Survivors and rules are taken from the save. Start the run to continue.", "Персонажи и правила взяты из сохранения. Начните забег, чтобы продолжить.", "Überlebende und Regeln stammen aus dem Spielstand. Starte den Lauf, um fortzufahren.", "Los supervivientes y las reglas vienen de la partida guardada. Empieza la partida para continuar.", "Les survivants et les règles proviennent de la sauvegarde. Lancez la partie pour continuer.", "Sopravvissuti e regole provengono dal salvataggio. Avvia la partita per continuare.", "Sobreviventes e regras vêm do jogo salvo. Inicie a partida para continuar.", "Hayatta kalanlar ve kurallar kayıttan alınır. Devam etmek için oyunu başlatın.",
                "サバイバーとルールはセーブデータのものになります。ランを開始すると続きから遊べます。", "생존자와 규칙은 저장 파일을 따릅니다. 런을 시작하면 이어서 진행합니다.", "幸存者和规则取自存档。开始游戏即可继续。" },
            ["HINT_MULTI"] = new[] { "Create a lobby, invite your friends and start the game – the save will be loaded.", "Создайте лобби, пригласите друзей и начните игру – сохранение загрузится.", "Erstelle eine Lobby, lade Freunde ein und starte das Spiel – der Spielstand wird geladen.", "Crea una sala, invita a tus amigos y empieza la partida: se cargará la partida guardada.", "Créez un salon, invitez vos amis et lancez la partie : la sauvegarde sera chargée.", "Crea una lobby, invita i tuoi amici e avvia la partita: il salvataggio verrà caricato.", "Crie um lobby, convide seus amigos e inicie a partida – o jogo salvo será carregado.", "Bir lobi oluşturun, arkadaşlarınızı davet edin ve oyunu başlatın – kayıt yüklenecek.",
                "ロビーを作成してフレンドを招待し、ゲームを開始するとセーブデータがロードされます。", "로비를 만들고 친구를 초대한 뒤 게임을 시작하면 저장 파일을 불러옵니다.", "创建大厅、邀请好友并开始游戏，即可读取存档。" },
            ["CANCELLED"] = new[] { "Loading cancelled.", "Загрузка отменена.", "Laden abgebrochen.", "Carga cancelada.", "Chargement annulé.", "Caricamento annullato.", "Carregamento cancelado.", "Yükleme iptal edildi.",
                "ロードをキャンセルしました。", "불러오기를 취소했습니다.", "已取消读取。" },
            ["NEED_MULTI"] = new[] { "This is a multiplayer save – load it from a multiplayer lobby.", "Это сохранение совместной игры – загружайте его из лобби совместной игры.", "Dies ist ein Mehrspieler-Spielstand – lade ihn aus einer Mehrspieler-Lobby.", "Es una partida multijugador: cárgala desde una sala multijugador.", "C'est une sauvegarde multijoueur : chargez-la depuis un salon multijoueur.", "È un salvataggio multigiocatore: caricalo da una lobby multigiocatore.", "Este é um jogo salvo multijogador – carregue-o em um lobby multijogador.", "Bu çok oyunculu bir kayıt – çok oyunculu bir lobiden yükleyin.",
                "これはマルチプレイのセーブです。マルチプレイのロビーからロードしてください。", "멀티 플레이 저장 파일입니다. 멀티 플레이 로비에서 불러오세요.", "这是多人存档，请在多人大厅中读取。" },
            ["NEED_SOLO"] = new[] { "This is a single player save – load it from a single player game.", "Это сохранение одиночной игры – загружайте его в одиночной игре.", "Dies ist ein Einzelspieler-Spielstand – lade ihn in einem Einzelspielerspiel.", "Es una partida de un jugador: cárgala desde una partida de un jugador.", "C'est une sauvegarde solo : chargez-la depuis une partie solo.", "È un salvataggio per giocatore singolo: caricalo da una partita in singolo.", "Este é um jogo salvo de um jogador – carregue-o em uma partida de um jogador.", "Bu tek oyunculu bir kayıt – tek oyunculu bir oyundan yükleyin.",
                "これはシングルプレイのセーブです。シングルプレイでロードしてください。", "싱글 플레이 저장 파일입니다. 싱글 플레이에서 불러오세요.", "这是单人存档，请在单人游戏中读取。" },
            ["SAVED"] = new[] { "Game saved: {0}. Loading restarts this stage with your current items and gold.", "Игра сохранена: {0}. При загрузке этап начнётся заново с текущими предметами и золотом.", "Spiel gespeichert: {0}. Beim Laden beginnt die Stufe neu – mit deinen aktuellen Gegenständen und deinem Gold.", "Partida guardada: {0}. Al cargarla, la etapa empieza de nuevo con tus objetos y oro actuales.", "Partie sauvegardée : {0}. Au chargement, le niveau recommence avec vos objets et votre or actuels.", "Partita salvata: {0}. Al caricamento il livello ricomincia con gli oggetti e l'oro attuali.", "Jogo salvo: {0}. Ao carregar, a fase recomeça com seus itens e ouro atuais.", "Oyun kaydedildi: {0}. Yüklendiğinde aşama mevcut eşyalarınız ve altınınızla yeniden başlar.",
                "セーブしました：{0}。ロードすると現在のアイテムとゴールドのままステージの最初から始まります。", "게임이 저장되었습니다: {0}. 불러오면 현재 아이템과 골드를 가진 채 스테이지를 처음부터 시작합니다.", "游戏已保存：{0}。读取后将保留当前物品和金币，从本关开头重新开始。" },
            ["HOST_ONLY"] = new[] { "Only the host can save the game.", "Сохранять игру может только хост.", "Nur der Host kann das Spiel speichern.", "Solo el anfitrión puede guardar la partida.", "Seul l'hôte peut sauvegarder la partie.", "Solo l'host può salvare la partita.", "Apenas o anfitrião pode salvar o jogo.", "Oyunu yalnızca kurucu kaydedebilir.",
                "セーブできるのはホストだけです。", "호스트만 게임을 저장할 수 있습니다.", "只有房主可以保存游戏。" },
            ["LOAD_HOST_ONLY"] = new[] { "Only the host can load a save.", "Загрузить сохранение может только хост.", "Nur der Host kann einen Spielstand laden.", "Solo el anfitrión puede cargar una partida.", "Seul l'hôte peut charger une sauvegarde.", "Solo l'host può caricare un salvataggio.", "Apenas o anfitrião pode carregar um jogo salvo.", "Kaydı yalnızca kurucu yükleyebilir.",
                "セーブをロードできるのはホストだけです。", "호스트만 저장 파일을 불러올 수 있습니다.", "只有房主可以读取存档。" },
            ["UNSUPPORTED"] = new[] { "Saving is not available in this game mode.", "В этом режиме сохранение недоступно.", "In diesem Spielmodus ist Speichern nicht möglich.", "No se puede guardar en este modo de juego.", "La sauvegarde n'est pas disponible dans ce mode de jeu.", "Il salvataggio non è disponibile in questa modalità.", "Não é possível salvar neste modo de jogo.", "Bu oyun modunda kayıt yapılamaz.",
                "このゲームモードではセーブできません。", "이 게임 모드에서는 저장할 수 없습니다.", "此游戏模式无法保存。" },
            ["NOTHING"] = new[] { "Nothing to save yet – wait for the stage to load.", "Пока нечего сохранять – дождитесь загрузки этапа.", "Noch nichts zu speichern – warte, bis die Stufe geladen ist.", "Aún no hay nada que guardar: espera a que cargue la etapa.", "Rien à sauvegarder pour l'instant : attendez le chargement du niveau.", "Ancora niente da salvare: attendi il caricamento del livello.", "Ainda não há nada para salvar – aguarde a fase carregar.", "Henüz kaydedilecek bir şey yok – aşamanın yüklenmesini bekleyin.",
                "まだセーブできません。ステージの読み込みを待ってください。", "아직 저장할 내용이 없습니다. 스테이지가 로드될 때까지 기다리세요.", "暂时没有可保存的内容，请等待关卡加载。" },
            ["WRONG_MODE"] = new[] { "This save is from another game mode ({0}). Choose it in the main menu.", "Это сохранение из другого режима ({0}). Выберите его в главном меню.", "Dieser Spielstand stammt aus einem anderen Spielmodus ({0}). Wähle ihn im Hauptmenü.", "Esta partida guardada es de otro modo de juego ({0}). Elígelo en el menú principal.", "Cette sauvegarde provient d'un autre mode de jeu ({0}). Choisissez-le dans le menu principal.", "Questo salvataggio appartiene a un'altra modalità ({0}). Selezionala dal menu principale.", "Este jogo salvo é de outro modo de jogo ({0}). Escolha-o no menu principal.", "Bu kayıt başka bir oyun moduna ait ({0}). Ana menüden o modu seçin.",
                "このセーブデータは別のゲームモード（{0}）のものです。メインメニューで選択してください。", "이 저장 파일은 다른 게임 모드({0})의 것입니다. 메인 메뉴에서 해당 모드를 선택하세요.", "此存档属于其他游戏模式（{0}），请在主菜单中选择该模式。" },
            ["LOADED"] = new[] { "Saved game loaded.", "Сохранение загружено.", "Spielstand geladen.", "Partida cargada.", "Sauvegarde chargée.", "Salvataggio caricato.", "Jogo salvo carregado.", "Kayıt yüklendi.",
                "セーブデータをロードしました。", "저장된 게임을 불러왔습니다.", "存档已读取。" },
            ["ERROR"] = new[] { "Save error: {0}", "Ошибка сохранения: {0}", "Fehler beim Speichern: {0}", "Error de guardado: {0}", "Erreur de sauvegarde : {0}", "Errore di salvataggio: {0}", "Erro ao salvar: {0}", "Kayıt hatası: {0}",
                "セーブエラー：{0}", "저장 오류: {0}", "存档错误：{0}" },
            ["LOAD_ERROR"] = new[] { "Could not load the save: {0}", "Не удалось загрузить сохранение: {0}", "Spielstand konnte nicht geladen werden: {0}", "No se pudo cargar la partida: {0}", "Impossible de charger la sauvegarde : {0}", "Impossibile caricare il salvataggio: {0}", "Não foi possível carregar o jogo salvo: {0}", "Kayıt yüklenemedi: {0}",
                "セーブデータをロードできませんでした：{0}", "저장 파일을 불러올 수 없습니다: {0}", "无法读取存档：{0}" },
            ["DELETED_DEATH"] = new[] { "The run is lost – its save has been deleted.", "Забег проигран – его сохранение удалено.", "Der Lauf ist verloren – sein Spielstand wurde gelöscht.", "La partida se ha perdido: su guardado se ha eliminado.", "La partie est perdue – sa sauvegarde a été supprimée.", "La partita è persa: il suo salvataggio è stato eliminato.", "A partida foi perdida – o jogo salvo foi excluído.", "Oyun kaybedildi – kaydı silindi.",
                "ランに敗北しました。セーブデータを削除しました。", "런에서 패배했습니다. 저장 파일이 삭제되었습니다.", "本局失败，存档已删除。" },
            ["DELETED_WIN"] = new[] { "The run is won – its save has been deleted.", "Забег пройден – его сохранение удалено.", "Der Lauf ist gewonnen – sein Spielstand wurde gelöscht.", "¡Partida ganada! Su guardado se ha eliminado.", "La partie est gagnée – sa sauvegarde a été supprimée.", "La partita è vinta: il suo salvataggio è stato eliminato.", "A partida foi vencida – o jogo salvo foi excluído.", "Oyun kazanıldı – kaydı silindi.",
                "ランに勝利しました。セーブデータを削除しました。", "런에서 승리했습니다. 저장 파일이 삭제되었습니다.", "本局胜利，存档已删除。" },
            ["CANCEL_LOAD"] = new[] { "Cancel loading", "Отменить загрузку", "Laden abbrechen", "Cancelar carga", "Annuler le chargement", "Annulla caricamento", "Cancelar carregamento", "Yüklemeyi iptal et",
                "ロードをキャンセル", "불러오기 취소", "取消读取" },
            ["LOBBY_PICK"] = new[] { "picked in lobby: {0}", "в лобби: {0}", "in der Lobby: {0}", "en la sala: {0}", "dans le salon : {0}", "nella lobby: {0}", "no lobby: {0}", "lobide: {0}",
                "ロビーで選択：{0}", "로비 선택: {0}", "大厅选择：{0}" },
            ["SETTINGS"] = new[] { "Settings", "Настройки", "Einstellungen", "Ajustes", "Paramètres", "Impostazioni", "Configurações", "Ayarlar",
                "設定", "설정", "设置" },
            ["SETTINGS_NOTE"] = new[] { "Changes apply right away and are stored in BepInEx/config/user.cheepsave.cfg. Only the host's settings matter.", "Изменения действуют сразу и хранятся в BepInEx/config/user.cheepsave.cfg. Важны настройки хоста.", "Änderungen gelten sofort und werden in BepInEx/config/user.cheepsave.cfg gespeichert. Es zählen die Einstellungen des Hosts.", "Los cambios se aplican al momento y se guardan en BepInEx/config/user.cheepsave.cfg. Cuentan los ajustes del anfitrión.", "Les changements s'appliquent tout de suite et sont enregistrés dans BepInEx/config/user.cheepsave.cfg. Seuls ceux de l'hôte comptent.", "Le modifiche valgono subito e sono salvate in BepInEx/config/user.cheepsave.cfg. Contano le impostazioni dell'host.", "As mudanças valem na hora e ficam em BepInEx/config/user.cheepsave.cfg. Valem as configurações do anfitrião.", "Değişiklikler hemen geçerli olur ve BepInEx/config/user.cheepsave.cfg dosyasına kaydedilir. Kurucunun ayarları geçerlidir.",
                "変更はすぐに反映され、BepInEx/config/user.cheepsave.cfg に保存されます。ホストの設定が使われます。", "변경 사항은 즉시 적용되며 BepInEx/config/user.cheepsave.cfg에 저장됩니다. 호스트의 설정이 적용됩니다.", "更改立即生效并保存在 BepInEx/config/user.cheepsave.cfg 中。以房主的设置为准。" },
            ["OPT_AUTOSAVE"] = new[] { "Auto save", "Автосохранение", "Automatisch speichern", "Guardado automático", "Sauvegarde automatique", "Salvataggio automatico", "Salvamento automático", "Otomatik kayıt",
                "オートセーブ", "자동 저장", "自动存档" },
            ["OPT_AUTOSAVE_DESC"] = new[] { "Also write the save automatically at the start of every stage.", "Записывать сохранение автоматически в начале каждого этапа.", "Den Spielstand zusätzlich zu Beginn jeder Stufe automatisch schreiben.", "Guardar también automáticamente al comienzo de cada etapa.", "Écrire aussi la sauvegarde automatiquement au début de chaque niveau.", "Salva anche automaticamente all'inizio di ogni livello.", "Também salvar automaticamente no início de cada fase.", "Her aşamanın başında kaydı otomatik olarak da yaz.",
                "各ステージの開始時にも自動でセーブします。", "각 스테이지가 시작될 때도 자동으로 저장합니다.", "每关开始时也自动存档。" },
            ["OPT_STAGESTART"] = new[] { "Save as at stage start", "Сохранять как в начале этапа", "Stand vom Stufenbeginn speichern", "Guardar como al inicio de la etapa", "Sauvegarder l'état du début du niveau", "Salva come a inizio livello", "Salvar como no início da fase", "Aşama başındaki hâli kaydet",
                "ステージ開始時の状態でセーブ", "스테이지 시작 시점으로 저장", "按关卡开始时的状态存档" },
            ["OPT_STAGESTART_DESC"] = new[] { "Items, gold and allies are saved as they were at the start of the stage, not at the moment of saving.", "Предметы, золото и союзники сохраняются такими, какими были в начале этапа, а не в момент сохранения.", "Gegenstände, Gold und Verbündete werden wie zu Beginn der Stufe gespeichert, nicht wie beim Speichern.", "Objetos, oro y aliados se guardan como estaban al inicio de la etapa, no en el momento de guardar.", "Objets, or et alliés sont sauvegardés tels qu'au début du niveau, et non au moment de la sauvegarde.", "Oggetti, oro e alleati vengono salvati com'erano a inizio livello, non al momento del salvataggio.", "Itens, ouro e aliados são salvos como estavam no início da fase, não no momento de salvar.", "Eşyalar, altın ve müttefikler kayıt anındaki gibi değil, aşamanın başındaki gibi kaydedilir.",
                "アイテム・ゴールド・味方は、セーブした時点ではなくステージ開始時の状態で保存されます。", "아이템, 골드, 아군을 저장 시점이 아니라 스테이지 시작 시점 상태로 저장합니다.", "物品、金钱和盟友按关卡开始时的状态保存，而不是存档那一刻。" },
            ["OPT_DELDEATH"] = new[] { "Delete save on death", "Удалять сохранение при смерти", "Spielstand bei Tod löschen", "Eliminar guardado al morir", "Supprimer la sauvegarde à la mort", "Elimina salvataggio alla morte", "Excluir jogo salvo ao morrer", "Ölünce kaydı sil",
                "死亡時にセーブを削除", "사망 시 저장 삭제", "死亡时删除存档" },
            ["OPT_DELDEATH_DESC"] = new[] { "When the run is lost (the whole team died), its save is deleted.", "Если забег проигран (погибла вся команда), его сохранение удаляется.", "Ist der Lauf verloren (das ganze Team ist tot), wird sein Spielstand gelöscht.", "Si la partida se pierde (murió todo el equipo), se elimina su guardado.", "Si la partie est perdue (toute l'équipe est morte), sa sauvegarde est supprimée.", "Se la partita è persa (è morta tutta la squadra), il suo salvataggio viene eliminato.", "Se a partida for perdida (a equipe toda morreu), o jogo salvo é excluído.", "Oyun kaybedilirse (tüm takım öldüyse) kaydı silinir.",
                "ランに敗北すると（チーム全員が死亡）、そのセーブデータを削除します。", "런에서 패배하면(팀 전원 사망) 해당 저장 파일을 삭제합니다.", "本局失败（全队阵亡）时删除其存档。" },
            ["OPT_DELWIN"] = new[] { "Delete save on victory", "Удалять сохранение при победе", "Spielstand bei Sieg löschen", "Eliminar guardado al ganar", "Supprimer la sauvegarde en cas de victoire", "Elimina salvataggio alla vittoria", "Excluir jogo salvo ao vencer", "Kazanınca kaydı sil",
                "勝利時にセーブを削除", "승리 시 저장 삭제", "胜利时删除存档" },
            ["OPT_DELWIN_DESC"] = new[] { "When the run is won, its save is deleted.", "Если забег пройден, его сохранение удаляется.", "Ist der Lauf gewonnen, wird sein Spielstand gelöscht.", "Si la partida se gana, se elimina su guardado.", "Si la partie est gagnée, sa sauvegarde est supprimée.", "Se la partita è vinta, il suo salvataggio viene eliminato.", "Se a partida for vencida, o jogo salvo é excluído.", "Oyun kazanılırsa kaydı silinir.",
                "ランに勝利すると、そのセーブデータを削除します。", "런에서 승리하면 해당 저장 파일을 삭제합니다.", "本局胜利时删除其存档。" },
        };

        /// <summary>
        /// Turns a language name into a column index from 0 to 10. It never throws and never
        /// returns a value outside Langs. Any name it cannot place yields 0, which is how English
        /// becomes the fallback for every unrecognised language.
        /// </summary>
        private static int LangIndex(string languageName)
        {
            // This check matters mainly for null, since calling ToLowerInvariant on a null string
            // throws NullReferenceException. An empty name would match nothing in the loop and
            // reach 0 anyway.
            if (string.IsNullOrEmpty(languageName))
            {
                // Gives the same result the loop's fallback would, so missing and unknown names
                // are both treated as English.
                return 0;
            }

            // The invariant culture makes the match independent of the user's locale, and
            // lower-casing makes it independent of capitalisation, so "DE" and "de" both give 2.
            // Only case is normalised. Surrounding spaces, or an underscore separator as in
            // "pt_BR", are left as they are, and such names fall through to English.
            var name = languageName.ToLowerInvariant();
            // Scans in Langs order and returns on the first hit. Every code is distinct and two
            // letters long, so at most one entry can match a given name. The order therefore
            // decides only which column each code maps to, never which of two codes wins.
            for (var i = 0; i < Langs.Length; i++)
            {
                // A name matches when it equals a code or begins with the code followed by a
                // hyphen, so a regional tag picks its base language. "pt-BR" lower-cases to
                // "pt-br", starts with "pt-" and gives 6; "zh-CN" gives 10. The hyphen stops a
                // longer word matching on its first letters alone: "english" neither equals "en"
                // nor starts with "en-", so it matches nothing and still ends at 0 through the
                // fallback.
                if (name == Langs[i] || name.StartsWith(Langs[i] + "-"))
                {
                    // i is both the position in Langs and the column read in every Strings row;
                    // for "ko" it is 9, for "ja" it is 8.
                    return i;
                }
            }

            // Reached for any name that fits no code, for example "pl" or "portuguese". Returning
            // 0 rather than a sentinel such as -1 lets Get index the row directly, with no extra
            // check.
            return 0;
        }

        /// <summary>
        /// Looks up the key first and works out the language only after a hit, so an unknown key
        /// returns the marker without calling LangIndex at all. The result is the raw table entry:
        /// placeholders like {0} are not filled here, so text such as LOOP comes back as "Loop {0}"
        /// in English.
        /// </summary>
        public static string Get(string key, string languageName)
        {
            // TryGetValue avoids the KeyNotFoundException the indexer would throw for an unknown
            // key. A null key still throws ArgumentNullException, because Dictionary does not
            // accept null keys.
            if (!Strings.TryGetValue(key, out var arr))
            {
                // Concatenation gives, for example, "CHEEPSAVE_TAB_SOL" for the key "TAB_SOL". The
                // result does not depend on the language, so every language shows the same marker.
                return Prefix + key;
            }

            // LangIndex returns only positions in Langs, so the index is always between 0 and 10.
            // For a German player asking for CLOSE, LangIndex("de") returns 2, and slot 2 of the
            // CLOSE row is "Schließen". A row shorter than Langs would throw here only for
            // languages past its end, so English players would not notice it.
            return arr[LangIndex(languageName)];
        }

        /// <summary>
        /// Shorthand that supplies the game's current language name from RoR2's Language class,
        /// read anew on every call. Text fetched after the player switches language comes out in
        /// the new language, while strings already fetched keep the old one. Because it goes
        /// through Get, T has the same fallbacks: unknown keys give the prefixed marker and
        /// unrecognised languages give English.
        /// </summary>
        public static string T(string key) => Get(key, Language.currentLanguageName);
    }
}
