/* Stand-in for the native move classifier jdScoring that src/WelsaRix/JDCScoringManager.cs loads:
 * not a classifier. A move scores from the energy of the motion samples it is given (the mean
 * change of acceleration from one sample to the next), deterministically; a move never loaded
 * scores nothing. Layouts match ScoreResult and BufferedMove (src/WelsaRix). */
#include <math.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    double time;
    float x, y, z;
} BufferedMove;

typedef struct {
    float rawScore;
    float energyAmount;
    float energyFactor;
    int rating;
} ScoreResult;

/* The energy that gives a full score, in g per sample. */
#define FULL_ENERGY 0.5f

/* The moves loaded, by name. */
static char **moves_loaded;
static int loaded_count;

static int find(const unsigned char *move, int move_length)
{
    for (int i = 0; i < loaded_count; i++)
        if ((int)strlen(moves_loaded[i]) == move_length && memcmp(moves_loaded[i], move, move_length) == 0)
            return 1;
    return 0;
}

int load(const unsigned char *move, int move_length, const unsigned char *source, int source_length)
{
    if (move == NULL || move_length <= 0 || source == NULL || source_length <= 0)
        return 0;
    if (find(move, move_length))
        return 1;
    char **grown = realloc(moves_loaded, (loaded_count + 1) * sizeof(char *));
    if (grown == NULL)
        return 0;
    moves_loaded = grown;
    char *name = malloc(move_length + 1);
    memcpy(name, move, move_length);
    name[move_length] = 0;
    moves_loaded[loaded_count++] = name;
    return 1;
}

void scoreMove(const unsigned char *move, int move_length, double start_time, int duration,
               const BufferedMove *moves, int count, ScoreResult *info)
{
    (void)start_time;
    (void)duration;
    memset(info, 0, sizeof(*info));
    if (!find(move, move_length) || moves == NULL || count < 2)
        return;
    double energy = 0;
    for (int i = 1; i < count; i++) {
        double dx = moves[i].x - moves[i - 1].x, dy = moves[i].y - moves[i - 1].y, dz = moves[i].z - moves[i - 1].z;
        energy += sqrt(dx * dx + dy * dy + dz * dz);
    }
    energy /= count - 1;
    float factor = (float)(energy / FULL_ENERGY);
    if (factor > 1)
        factor = 1;
    info->energyAmount = (float)energy;
    info->energyFactor = factor;
    info->rawScore = factor;
    /* 0 missed, 1 ok, 2 good, 3 super, 4 perfect */
    info->rating = factor < 0.2f ? 0 : factor < 0.45f ? 1 : factor < 0.7f ? 2 : factor < 0.9f ? 3 : 4;
}

int closeScoreWrapper(void)
{
    int had = loaded_count > 0;
    for (int i = 0; i < loaded_count; i++)
        free(moves_loaded[i]);
    free(moves_loaded);
    moves_loaded = NULL;
    loaded_count = 0;
    return had;
}
