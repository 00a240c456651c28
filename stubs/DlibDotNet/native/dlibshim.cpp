// Stand-in part: the native half of the DlibDotNet stand-in. A C interface over Debian's dlib for
// the calls that the project makes. Images cross as packed rgb_pixel rows; buffers returned here
// are freed with dn_free. Each call returns null, or the message of the exception dlib threw.
#include <dlib/clustering.h>
#include <dlib/image_io.h>
#include <dlib/image_processing.h>
#include <dlib/image_processing/frontal_face_detector.h>
#include <dlib/image_transforms.h>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <memory>
#include <string>

using namespace dlib;
typedef matrix<rgb_pixel> image;

static thread_local std::string last_error;

template <typename F> static const char* guard(F f)
{
    try
    {
        f();
        return nullptr;
    }
    catch (std::exception& e)
    {
        last_error = e.what();
        return last_error.c_str();
    }
}

static image to_image(const rgb_pixel* px, int64_t rows, int64_t cols)
{
    image img(rows, cols);
    if (rows * cols > 0)
        std::memcpy(image_data(img), px, rows * cols * sizeof(rgb_pixel));
    return img;
}

static void give(const image& img, rgb_pixel** px, int64_t* rows, int64_t* cols)
{
    *rows = img.nr();
    *cols = img.nc();
    *px = (rgb_pixel*)std::malloc(img.size() * sizeof(rgb_pixel) + 1);
    if (img.size() > 0)
        std::memcpy(*px, image_data(img), img.size() * sizeof(rgb_pixel));
}

extern "C"
{
    void dn_free(void* p) { std::free(p); }

    const char* dn_load_image(const char* path, rgb_pixel** px, int64_t* rows, int64_t* cols)
    {
        return guard([&] {
            image img;
            load_image(img, path);
            give(img, px, rows, cols);
        });
    }

    const char* dn_save_jpeg(const rgb_pixel* px, int64_t rows, int64_t cols, const char* path, int quality)
    {
        return guard([&] { save_jpeg(to_image(px, rows, cols), path, quality); });
    }

    const char* dn_save_png(const rgb_pixel* px, int64_t rows, int64_t cols, const char* path)
    {
        return guard([&] { save_png(to_image(px, rows, cols), path); });
    }

    const char* dn_resize_image(const rgb_pixel* px, int64_t rows, int64_t cols, double scale,
        rgb_pixel** out, int64_t* out_rows, int64_t* out_cols)
    {
        return guard([&] {
            image img = to_image(px, rows, cols);
            resize_image(scale, img);
            give(img, out, out_rows, out_cols);
        });
    }

    const char* dn_rotate_image(const rgb_pixel* px, int64_t rows, int64_t cols, double angle,
        rgb_pixel** out, int64_t* out_rows, int64_t* out_cols)
    {
        return guard([&] {
            image rotated;
            rotate_image(to_image(px, rows, cols), rotated, angle, interpolate_quadratic());
            give(rotated, out, out_rows, out_cols);
        });
    }

    void* dn_detector_new() { return new frontal_face_detector(get_frontal_face_detector()); }

    void dn_detector_free(void* detector) { delete (frontal_face_detector*)detector; }

    // Each face gives left, top, right, bottom.
    const char* dn_detect_faces(void* detector, const rgb_pixel* px, int64_t rows, int64_t cols,
        int64_t** rects, int32_t* count)
    {
        return guard([&] {
            std::vector<rectangle> found = (*(frontal_face_detector*)detector)(to_image(px, rows, cols));
            *count = found.size();
            *rects = (int64_t*)std::malloc(found.size() * 4 * sizeof(int64_t) + 1);
            for (size_t i = 0; i < found.size(); i++)
            {
                (*rects)[4 * i] = found[i].left();
                (*rects)[4 * i + 1] = found[i].top();
                (*rects)[4 * i + 2] = found[i].right();
                (*rects)[4 * i + 3] = found[i].bottom();
            }
        });
    }

    const char* dn_shape_predictor_load(const char* path, void** predictor)
    {
        return guard([&] {
            std::unique_ptr<shape_predictor> sp(new shape_predictor());
            deserialize(path) >> *sp;
            *predictor = sp.release();
        });
    }

    void dn_shape_predictor_free(void* predictor) { delete (shape_predictor*)predictor; }

    // rect is left, top, right, bottom; each part gives x, y.
    const char* dn_shape_predictor_detect(void* predictor, const rgb_pixel* px, int64_t rows, int64_t cols,
        const int64_t* rect, int64_t** parts, int32_t* count)
    {
        return guard([&] {
            full_object_detection shape = (*(shape_predictor*)predictor)(to_image(px, rows, cols),
                rectangle(rect[0], rect[1], rect[2], rect[3]));
            *count = shape.num_parts();
            *parts = (int64_t*)std::malloc(shape.num_parts() * 2 * sizeof(int64_t) + 1);
            for (unsigned long i = 0; i < shape.num_parts(); i++)
            {
                (*parts)[2 * i] = shape.part(i).x();
                (*parts)[2 * i + 1] = shape.part(i).y();
            }
        });
    }

    // chip receives left, top, right, bottom, angle, rows, columns.
    const char* dn_face_chip_details(const int64_t* rect, const int64_t* parts, int32_t count,
        uint32_t size, double padding, double* chip)
    {
        return guard([&] {
            std::vector<point> points;
            for (int32_t i = 0; i < count; i++)
                points.push_back(point(parts[2 * i], parts[2 * i + 1]));
            chip_details details = get_face_chip_details(
                full_object_detection(rectangle(rect[0], rect[1], rect[2], rect[3]), points), size, padding);
            chip[0] = details.rect.left();
            chip[1] = details.rect.top();
            chip[2] = details.rect.right();
            chip[3] = details.rect.bottom();
            chip[4] = details.angle;
            chip[5] = details.rows;
            chip[6] = details.cols;
        });
    }

    const char* dn_extract_image_chip(const rgb_pixel* px, int64_t rows, int64_t cols, const double* chip,
        rgb_pixel** out, int64_t* out_rows, int64_t* out_cols)
    {
        return guard([&] {
            chip_details details(drectangle(chip[0], chip[1], chip[2], chip[3]),
                chip_dims((unsigned long)chip[5], (unsigned long)chip[6]), chip[4]);
            image face;
            extract_image_chip(to_image(px, rows, cols), details, face);
            give(face, out, out_rows, out_cols);
        });
    }

    // pairs holds two node indexes an edge; labels has room for the highest index plus one.
    const char* dn_chinese_whispers(const uint32_t* pairs, int64_t count, uint32_t iterations,
        uint32_t* labels, uint32_t* clusters)
    {
        return guard([&] {
            std::vector<sample_pair> edges;
            for (int64_t i = 0; i < count; i++)
                edges.push_back(sample_pair(pairs[2 * i], pairs[2 * i + 1]));
            std::vector<unsigned long> found;
            *clusters = chinese_whispers(edges, found, iterations);
            for (size_t i = 0; i < found.size(); i++)
                labels[i] = found[i];
        });
    }
}
